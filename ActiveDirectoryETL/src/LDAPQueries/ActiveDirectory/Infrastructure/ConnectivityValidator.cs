using System.DirectoryServices.ActiveDirectory;
using ActiveDirectoryETL.DesignTime.CustomPropertiesConfiguration;
using LDAPETL.DesignTime.Validation;
using LDAPETL.LDAP.Infrastructure;

namespace ActiveDirectoryETL.LDAPQueries.ActiveDirectory.Infrastructure
{
    /// <summary>
    /// The forest, domain and query checks of ActiveDirectoryConnectionValidator: the forest through
    /// its directory context, the rest through LDAPETL's validators; a failure throws its message.
    /// </summary>
    public static class ConnectivityValidator
    {
        public static void IsActiveDirectoryForestAccessible(CustomPropertiesManager customPropertiesManager)
        {
            Forest.GetForest(new QueryParametersFactory(customPropertiesManager).GetSchemaQueryParameters().BuildDirectoryContext());
        }

        public static void IsActiveDirectoryDomainAccessible(CustomPropertiesManager customPropertiesManager)
        {
            using (var domainConnection = customPropertiesManager.GetLdapConnection())
            {
                LDAPETL.LDAP.Infrastructure.ConnectivityValidator.IsHostOrDomainAccessible(domainConnection);
            }
        }

        /// <summary>
        /// The search base must hold an entry, and every attribute to load must be in the schema.
        /// </summary>
        public static void IsLDAPQueryCorrect(CustomPropertiesManager customPropertiesManager)
        {
            using (var domainConnection = customPropertiesManager.GetLdapConnection())
            {
                var dataSearchRequest = customPropertiesManager.GetDataSearchRequest();
                LDAPETL.LDAP.Infrastructure.ConnectivityValidator.IsNamingContextAccessible(domainConnection, dataSearchRequest, NamingContextType.Data);
                new SchemaAttributesValidator(domainConnection, customPropertiesManager.GetSchemaMetaDiscoverySearchRequest(),
                    customPropertiesManager.GetDataSearchRequest()).Validate();
            }
        }
    }
}
