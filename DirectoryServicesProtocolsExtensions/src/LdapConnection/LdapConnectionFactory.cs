using System.DirectoryServices.Protocols;
using System.Net;

namespace DirectoryServicesProtocolsExtensions.LdapConnection
{
    /// <summary>
    /// Builds a connection from the host, port, SSL flag, authentication type and account held by
    /// an ILdapConnectionPropertiesContainer.
    /// </summary>
    public class LdapConnectionFactory
    {
        private readonly ILdapConnectionPropertiesContainer ldapConnectionPropertiesContainer;

        public LdapConnectionFactory(ILdapConnectionPropertiesContainer ldapConnectionPropertiesContainer)
        {
            this.ldapConnectionPropertiesContainer = ldapConnectionPropertiesContainer;
        }

        /// <summary>
        /// The connection is not bound here. With the process's own security context no
        /// credential is given, so the bind uses the identity the process runs under.
        /// </summary>
        public System.DirectoryServices.Protocols.LdapConnection Create()
        {
            var directoryIdentifier = new LdapDirectoryIdentifier(ldapConnectionPropertiesContainer.HostOrDomainName,
                ldapConnectionPropertiesContainer.LdapHostPortNumber);
            var ldapConnection = new System.DirectoryServices.Protocols.LdapConnection(directoryIdentifier)
            {
                AuthType = ldapConnectionPropertiesContainer.AuthType
            };
            ldapConnection.SessionOptions.SecureSocketLayer = ldapConnectionPropertiesContainer.UseSSLFlag;

            if (!ldapConnectionPropertiesContainer.UseProcessSecurityContextFlag)
            {
                ldapConnection.Credential = new NetworkCredential(ldapConnectionPropertiesContainer.ConnectionAccountName,
                    ldapConnectionPropertiesContainer.ConnectionAccountPassword);
            }

            return ldapConnection;
        }
    }
}
