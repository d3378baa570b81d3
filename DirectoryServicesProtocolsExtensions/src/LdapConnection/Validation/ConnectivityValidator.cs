using System;
using System.DirectoryServices.Protocols;

namespace DirectoryServicesProtocolsExtensions.LdapConnection.Validation
{
    /// <summary>
    /// Checks that the directory answers and accepts the connection's credentials.
    /// </summary>
    public static class ConnectivityValidator
    {
        /// <summary>
        /// LDAP_SERVER_DOWN, the code a bind fails with when nothing answers at the host and port.
        /// </summary>
        private const int ServerDownErrorCode = 81;

        /// <summary>
        /// Binds once. A server that cannot be reached is named in the message; any other bind
        /// failure, such as a wrong password, is passed on as it came.
        /// </summary>
        public static void TestConnectivity(System.DirectoryServices.Protocols.LdapConnection ldapConnection)
        {
            try
            {
                ldapConnection.Bind();
            }
            catch (LdapException e)
            {
                if (e.ErrorCode != ServerDownErrorCode)
                    throw;

                var directoryIdentifier = (LdapDirectoryIdentifier) ldapConnection.Directory;
                throw new Exception(string.Format("The LDAP server is unavailable: {0}:{1}",
                    string.Join(",", directoryIdentifier.Servers), directoryIdentifier.PortNumber), e);
            }
        }
    }
}
