/*
 * Builds an empty DataTable with one column for each attribute the search request asks for,
 * looking up each attribute's schema metadata over the given connection; no rows are added.
 */
using System.Data;
using System.DirectoryServices.Protocols;
using DirectoryServicesProtocolsExtensions.MetaData;
using DirectoryServicesProtocolsExtensions.LdapConnection;

namespace SsisLdapSource.DirectoryServicesProtocolsExtensions
{
    public static class ResultToSql
    {
        public static DataTable BuildDataTableToHoldResults(this SearchRequest searchRequest, LdapConnection ldapConnection, LdapMetaMapFactory ldapMetMapFactory)
        {
            var dataTable = new DataTable();

            foreach (string attributeToLoad in searchRequest.Attributes)
            {
                var attributeMetaData = Schema.GetAttributeMetaData(ldapConnection, attributeToLoad, ldapMetMapFactory);
                // Each column is named by the schema display name and typed by the semantic type
                // when one exists, else by the raw type; two attributes with the same display name
                // make Columns.Add throw DuplicateNameException.
                var col = new DataColumn(attributeMetaData.LdapDisplayName, (attributeMetaData.SemanticDotNetTypeEquivalent ?? attributeMetaData.RawDotNetTypeEquivalent));
                dataTable.Columns.Add(col);
            }

            return dataTable;
        }
	}
}
