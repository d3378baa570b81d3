/*
 * Turns the component's saved properties into the two parameter objects the queries need. The
 * schema parameters name only the forest, and the data parameters carry domain, base DN,
 * attributes to load, search filter and page size. Each call reads the properties anew through
 * CustomPropertiesManager, so it sees values saved since the factory was built. Both methods
 * branch the same way on UseTaskSecurityContext, so a change to one branch should be made to the
 * other.
 */
using ActiveDirectoryETL.DesignTime.CustomPropertiesConfiguration;
using ActiveDirectoryETL.LDAPQueries.ActiveDirectory.Data;
using ActiveDirectoryETL.LDAPQueries.ActiveDirectory.Schema;

namespace ActiveDirectoryETL.LDAPQueries.ActiveDirectory
{
    /// <summary>
    /// Builds the schema and data query parameters from the component's saved properties; the
    /// account and password are passed only when the task's security context is not used.
    /// </summary>
    public class QueryParametersFactory
    {
        private readonly CustomPropertiesManager customPropertiesManager;

        public QueryParametersFactory(CustomPropertiesManager customPropertiesManager)
        {
            this.customPropertiesManager = customPropertiesManager;
        }

        public ActiveDirectorySchemaQueryParameters GetSchemaQueryParameters()
        {
            var forestName = customPropertiesManager.GetForestNamePropertyValue();
            // When true, the constructor without an account is used, and the saved account name
            // and password are not read at all.
            return customPropertiesManager.GetUseTaskSecurityContextPropertyValue()
                ? new ActiveDirectorySchemaQueryParameters(forestName)
                : new ActiveDirectorySchemaQueryParameters(forestName,
                    customPropertiesManager.GetConnectionAccountNamePropertyValue(),
                    customPropertiesManager.GetConnectionAccountPasswordPropertyValue());
        }

        public ActiveDirectoryDataQueryParameters GetDataQueryParameters()
        {
            // The overload with credentials takes the account name and password first, ahead of
            // the same five values in the same order.
            return customPropertiesManager.GetUseTaskSecurityContextPropertyValue()
                ? new ActiveDirectoryDataQueryParameters(customPropertiesManager.GetDomainNamePropertyValue(),
                    customPropertiesManager.GetBaseDNPropertyValue(), customPropertiesManager.GetAttributesToLoadPropertyValue(),
                    customPropertiesManager.GetSearchFilterPropertyValue(), customPropertiesManager.GetPageSizePropertyValue())
                : new ActiveDirectoryDataQueryParameters(customPropertiesManager.GetConnectionAccountNamePropertyValue(),
                    customPropertiesManager.GetConnectionAccountPasswordPropertyValue(),
                    customPropertiesManager.GetDomainNamePropertyValue(), customPropertiesManager.GetBaseDNPropertyValue(),
                    customPropertiesManager.GetAttributesToLoadPropertyValue(), customPropertiesManager.GetSearchFilterPropertyValue(),
                    customPropertiesManager.GetPageSizePropertyValue());
        }
    }
}
