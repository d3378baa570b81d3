/*
 * Reads the attribute definitions of the schema page by page and builds one LDAPAttributeMetaMap
 * for each, keeping the whole list in memory before returning it. ActiveDirectoryDataMapper.GetMap
 * picks the map from name and syntax. This code then stamps name, syntax, multi-value flag and
 * maximum length onto it from the entry.
 */
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using LDAPETL.LDAP.Data;

namespace LDAPETL.LDAPToSSISTDataTypeMappings
{
    /// <summary>
    /// Builds one attribute map per attribute definition the schema search returns, typed by
    /// ActiveDirectoryDataMapper from its name and attributeSyntax.
    /// </summary>
    public class LDAPMetaMapFactory
    {
        private readonly LdapConnection ldapConnection;
        private readonly SearchRequest schemaMetaDiscoverySearchRequest;
        private readonly int maxColumnSpaceAllocation;

        public LDAPMetaMapFactory(LdapConnection ldapConnection, SearchRequest schemaMetaDiscoverySearchRequest, int maxColumnSpaceAllocation)
        {
            this.ldapConnection = ldapConnection;
            this.schemaMetaDiscoverySearchRequest = schemaMetaDiscoverySearchRequest;
            this.maxColumnSpaceAllocation = maxColumnSpaceAllocation;
        }

        public IEnumerable<LDAPAttributeMetaMap> CreateDataMaps()
        {
            var ldapMetaMaps = new List<LDAPAttributeMetaMap>();
            // Each entry must carry lDAPDisplayName, attributeSyntax and isSingleValued, whose
            // first values are read unchecked, so the search request has to ask for them.
            foreach (SearchResultEntryCollection page in LDAPQueryInvoker.PagedSearch(ldapConnection, schemaMetaDiscoverySearchRequest))
            {
                foreach (SearchResultEntry schemaEntry in page)
                {
                    var name = schemaEntry.Attributes["lDAPDisplayName"][0].ToString();
                    var syntax = schemaEntry.Attributes["attributeSyntax"][0].ToString();
                    var ldapMetaMap = ActiveDirectoryDataMapper.GetMap(name, syntax);
                    ldapMetaMap.LDAPDisplayName = name;
                    ldapMetaMap.LDAPSyntax = syntax;
                    // isSingleValued is the schema's TRUE/FALSE text.
                    ldapMetaMap.IsMultiValue = !schemaEntry.Attributes["isSingleValued"][0].ToString().Equals("TRUE");
                    // rangeUpper counts only for variable-length types and is taken as is, not
                    // capped. A string attribute with rangeUpper 64 gets 64 and one with 1024 gets
                    // 1024. One without rangeUpper, or any fixed-length type, gets
                    // maxColumnSpaceAllocation.
                    ldapMetaMap.MaxLength = schemaEntry.Attributes.Contains("rangeUpper") && ldapMetaMap.IsLengthVariable
                        ? int.Parse(schemaEntry.Attributes["rangeUpper"][0].ToString())
                        : maxColumnSpaceAllocation;
                    ldapMetaMaps.Add(ldapMetaMap);
                }
            }
            return ldapMetaMaps;
        }
    }
}
