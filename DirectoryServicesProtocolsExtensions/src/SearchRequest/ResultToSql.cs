/*
 * Builds an empty DataTable with one column per attribute the search request asks for, each named
 * by the schema's display name and typed by the meta map's semantic .NET type, or its raw type
 * when no semantic type is set.
 */
using System.Data;
using System.DirectoryServices.Protocols;
using DirectoryServicesProtocolsExtensions.MetaData;

namespace DirectoryServicesProtocolsExtensions.SearchRequest
{
    public static partial class ResultToSql
    {
        /// <summary>
        /// Builds the data table to hold results.
        /// </summary>
        /// <param name="searchRequest">The search request.</param>
        /// <param name="ldapConnection">The LDAP connection.</param>
        /// <param name="ldapMetMapFactory">The LDAP met map factory.</param>
        public static DataTable BuildDataTableToHoldResults(this System.DirectoryServices.Protocols.SearchRequest searchRequest, System.DirectoryServices.Protocols.LdapConnection ldapConnection, LdapMetaMapFactory ldapMetMapFactory)
        {
            var resultDataTable = new DataTable();

            foreach (var attribute in searchRequest.Attributes)
            {
                // A null map here fails on the next line; the PreExecuteTest validation rejects
                // such attributes beforehand.
                LdapAttributeMetaMap attributeMap = LdapConnection.Schema.GetAttributeMetaData(ldapConnection, attribute, ldapMetMapFactory);
                var column = new DataColumn(attributeMap.LdapDisplayName,
                    attributeMap.SemanticDotNetTypeEquivalent ?? attributeMap.RawDotNetTypeEquivalent);
                // If two requested attributes map to the same display name, Add throws
                // DuplicateNameException.
                resultDataTable.Columns.Add(column);
            }

            return resultDataTable;
        }
    }
}
