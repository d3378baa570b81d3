/*
 * Builds an empty DataTable whose columns follow the given attribute maps in order, each named by
 * LDAPDisplayName and typed by its .NET equivalent; a repeated column name makes Columns.Add
 * throw.
 */
using System.Collections.Generic;
using System.Data;
using LDAPETL.LDAPToSSISTDataTypeMappings;

namespace LDAPETL.LDAPQueryResultPackagers
{
    public static class LdapToSQLSchemaGenerator
    {
        public static DataTable CreateDataTableSchemaFromLDAPAttributeList(IEnumerable<LDAPAttributeMetaMap> ldapAttributesMetaMaps)
        {
            var dataTable = new DataTable();
            foreach (LDAPAttributeMetaMap ldapAttributeMetaMap in ldapAttributesMetaMaps)
            {
                dataTable.Columns.Add(new DataColumn(ldapAttributeMetaMap.LDAPDisplayName, ldapAttributeMetaMap.DotNetTypeEquivalent)); 
            }
            return dataTable;
        }
    }
}
