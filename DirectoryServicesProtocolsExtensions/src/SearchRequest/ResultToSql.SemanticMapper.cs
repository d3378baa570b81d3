/*
 * Extends a search request to build an empty DataTable with one typed column per requested
 * attribute, looking up each attribute's metadata over the given connection.
 */
using System.Data;
using System.DirectoryServices.Protocols;
using System.Security;
using System.Windows;
using System.Security.Principal;
using System.Data.Common;
using System.Data.SqlClient;
using DirectoryServicesProtocolsExtensions.LdapConnection.MetaData;
using DirectoryServicesProtocolsExtensions.MetaData;

namespace DirectoryServicesProtocolsExtensions.SearchRequest
{
    public static partial class ResultToSql
    {
        public static DataTable BuildDataTableToHoldResults(this System.DirectoryServices.Protocols.SearchRequest searchRequest, System.DirectoryServices.Protocols.LdapConnection ldapConnection)
        {
            DataTable dataTable = new DataTable();

            foreach (string attribute in searchRequest.Attributes)
            {
                // One schema lookup per requested attribute, so columns follow the order of
                // Attributes. An empty list yields a table with no columns.
                LdapAttributeMetaMap attributeMap = LdapConnection.Schema.GetAttributeMetaData(ldapConnection, attribute);

                // The column takes the semantic type when one is set and otherwise falls back to
                // the raw type.
                DataColumn dataColumn = new DataColumn(attributeMap.LdapDisplayName, attributeMap.SemanticDotNetTypeEquivalent ?? attributeMap.RawDotNetTypeEquivalent);

                // A second column with the same name makes Columns.Add throw.
                dataTable.Columns.Add(dataColumn);
            }

            return dataTable;
        }
    }
}
