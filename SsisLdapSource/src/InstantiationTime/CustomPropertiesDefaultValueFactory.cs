using System.DirectoryServices.Protocols;
using DirectoryServicesProtocolsExtensions.LdapConnection;
using System.Net.NetworkInformation;

namespace SsisLdapSource.InstantiationTime
{
    /// <summary>
    /// Computes environment-dependent defaults once per process, when the type is first used.
    /// </summary>
    public static class CustomPropertiesDefaultValueFactory
    {
        static CustomPropertiesDefaultValueFactory()
        {
            try
            {
                // Throws on machines without a network connection; the handler below turns that
                // into an empty name.
                DomainName = IPGlobalProperties.GetIPGlobalProperties().DomainName;
            }
            catch(NetworkInformationException) // can happen on machines with no network connection. In that case simply return empty string.
            {
                DomainName = string.Empty;
            }
        }

        public static string DomainName { get; private set; }

        public static string GetBaseDN()
        {
            // Asks the domain's server for its default naming context, so this call needs the
            // domain to be reachable; the connection is disposed once it has answered.
            if (string.IsNullOrEmpty(DomainName)) return string.Empty;
            using (var connection = new System.DirectoryServices.Protocols.LdapConnection(DomainName)) return Schema.GetDefaultNamingContextDN(connection);
        }
    }
}
