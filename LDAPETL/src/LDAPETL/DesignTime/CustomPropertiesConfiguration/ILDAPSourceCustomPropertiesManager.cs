using System.DirectoryServices.Protocols;

namespace LDAPETL.DesignTime.CustomPropertiesConfiguration
{
    /// <summary>
    /// What the validators and the run-time column manager need from a source component's custom
    /// properties: the connection, the schema and data search requests, and the string width limit.
    /// </summary>
    public interface ILDAPSourceCustomPropertiesManager
    {
        LdapConnection GetLdapConnection();

        /// <summary>
        /// A paged search over the schema's attribute definitions, each carrying LDAPDisplayName.
        /// </summary>
        SearchRequest GetSchemaMetaDiscoverySearchRequest();

        /// <summary>
        /// A paged search for the entries, asking for the attributes to load.
        /// </summary>
        SearchRequest GetDataSearchRequest();

        int GetMaxColumnSpaceAllocation();
    }
}
