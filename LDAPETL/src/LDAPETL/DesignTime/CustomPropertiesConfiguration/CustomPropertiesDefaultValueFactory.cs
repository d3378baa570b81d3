using System.DirectoryServices.Protocols;
using System.Net.NetworkInformation;
using LDAPETL.LDAP.Infrastructure;

namespace LDAPETL.DesignTime.CustomPropertiesConfiguration
{
    /// <summary>
    /// Supplies default property values taken from the machine's own domain, so a designer on a
    /// domain-joined host gets working defaults.
    /// </summary>
    public static class CustomPropertiesDefaultValueFactory
    {
        private static string domainName;
        static CustomPropertiesDefaultValueFactory()
        {
            // Runs once per process; a lookup failure leaves an empty domain name instead of
            // failing type initialization.
            try
            {
                DomainName = IPGlobalProperties.GetIPGlobalProperties().DomainName;
            }
            catch (NetworkInformationException)
            {
                DomainName = string.Empty;
            }
        }

        public static string DomainName
        {
            get { return domainName; }
            private set { domainName = value; }
        }

        public static string GetSchemaNamingContext()
        {
            // With no domain name no directory call is made and the default is empty; otherwise
            // the RootDSE is queried over a new connection, disposed once it has answered.
            if (string.IsNullOrEmpty(DomainName)) return string.Empty;
            using (var connection = new LdapConnection(DomainName)) return NamingContexts.GetRootDSE(connection).SchemaNamingContext;
        }

        public static string GetBaseDN()
        {
            if (string.IsNullOrEmpty(DomainName)) return string.Empty;
            using (var connection = new LdapConnection(DomainName)) return NamingContexts.GetRootDSE(connection).DefaultNamingContext;
        }
    }
}
