/*
 * Turns one page of LDAP search results into a DataTable whose columns come from the attribute
 * maps. At construction the maps are sorted once into single-valued and multi-valued lists,
 * keeping their order. Each entry then gives one row with the first value of each single-valued
 * attribute it has, followed by one row for every value of each multi-valued attribute it has.
 * Each multi-valued row is tagged with the entry's objectGUID, plus its distinguishedName and
 * objectCategory when present, so it can be joined back to the entry's main row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.DirectoryServices.Protocols;
using System.Linq;
using LDAPETL.LDAPToSSISTDataTypeMappings;

namespace LDAPETL.LDAPQueryResultPackagers
{
    public class LdapToSQLResultPackager
    {
        /// <summary>
        /// The empty list is only a starting value; the constructor replaces it with the caller's
        /// maps before the split runs.
        /// </summary>
        private readonly IEnumerable<LDAPAttributeMetaMap> ldapAttributeMetaMaps = new List<LDAPAttributeMetaMap>();
        private readonly List<LDAPAttributeMetaMap> singleValuedAttributes = new List<LDAPAttributeMetaMap>();
        private readonly List<LDAPAttributeMetaMap> multiValuedAttributes = new List<LDAPAttributeMetaMap>();

        public LdapToSQLResultPackager(IEnumerable<LDAPAttributeMetaMap> ldapAttributeMetaMaps)
        {
            this.ldapAttributeMetaMaps = ldapAttributeMetaMaps;

            SplitOutSingleValuedFromMultivalued();
        }

        public DataTable PackageSearchResultsIntoDataTable(SearchResultEntryCollection searchResultEntryCollection)
        {
            // Builds a new table for each call, so each page of results is packaged into its own
            // table with the full column set from every map.
            var outputTable = LdapToSQLSchemaGenerator.CreateDataTableSchemaFromLDAPAttributeList(ldapAttributeMetaMaps);

            foreach (SearchResultEntry searchResultEntry in searchResultEntryCollection)
            {
                ProcessSingleValuedAttributes(searchResultEntry, outputTable);
                ProcessMultiValuedAttributes(searchResultEntry, outputTable);
            }

            return outputTable;
        }

        private static bool IsDataForColumnAvailable(SearchResultEntry searchResultEntry, string columnName)
        {
            return searchResultEntry.Attributes.Contains(columnName);
        }

        private static void PutLDAPValueIntoCell(LDAPAttributeMetaMap attribute, DataRow newRow, object value)
        {
            // A map with a decoder stores the decoded object, such as a Guid or DateTime; without
            // one, the raw LDAP value goes into the cell as it is.
            if (attribute.DecodeLDAPValueFunction != null)
            {
                // decode the value if necessary before we put it into the cell
                newRow[attribute.LDAPDisplayName] = attribute.DecodeLDAPValueFunction(value);
            }
            else
            {
                newRow[attribute.LDAPDisplayName] = value;
            }
        }

        private static void AddUniqueIdentifiersToRowsHoldingMultiValueAttributeData(DataRow row, SearchResultEntry searchResultEntry)
        {
            // Every multi-valued row needs objectGUID in the entry, and the binary value is stored
            // in the cell as the Guid's string form.
            var guid = new Guid((byte[])searchResultEntry.Attributes["objectGUID"][0]);

            row["objectGUID"] = guid.ToString();

            if (searchResultEntry.Attributes.Contains("distinguishedName"))
            {
                row["distinguishedName"] = searchResultEntry.Attributes["distinguishedName"][0];
            }

            if (searchResultEntry.Attributes.Contains("objectCategory"))
            {
                row["objectCategory"] = searchResultEntry.Attributes["objectCategory"][0];
            }
        }

        private void SplitOutSingleValuedFromMultivalued()
        {
            foreach (var adAttribute in ldapAttributeMetaMaps)
            {
                if (adAttribute.IsMultiValue)
                {
                    multiValuedAttributes.Add(adAttribute);
                }
                else
                {
                    singleValuedAttributes.Add(adAttribute);
                }
            }
        }

        // SSIS and Active Directory see single and multi-valued attributes as two separate things
        // to SSIS, it will see each attribute as a separate output column
        // to Active Directory, each distinct attribute belongs to one Attributes collection
        private void ProcessSingleValuedAttributes(SearchResultEntry searchResultEntry, DataTable outputTable)
        {
            var newRow = outputTable.NewRow();

            // Only the first value of each single-valued attribute is used, and attributes missing
            // from the entry leave their cells at the column default.
            foreach (var attribute in singleValuedAttributes.Where(adAttribute => IsDataForColumnAvailable(searchResultEntry, adAttribute.LDAPDisplayName)))
            {
                PutLDAPValueIntoCell(attribute, newRow, searchResultEntry.Attributes[attribute.LDAPDisplayName][0]);
            }

            // The row is added even if the entry has none of the single-valued attributes, so
            // every entry gets exactly one main row.
            outputTable.Rows.Add(newRow);
        }

        private void ProcessMultiValuedAttributes(SearchResultEntry searchResultEntry, DataTable outputTable)
        {
            DataRow newRow;

            foreach (var attribute in multiValuedAttributes.Where(adAttribute => IsDataForColumnAvailable(searchResultEntry, adAttribute.LDAPDisplayName)))
            {
                // Values are read as the map's .NET type, and each value gets its own row that
                // holds only that value and the identifiers added next.
                foreach (var val in searchResultEntry.Attributes[attribute.LDAPDisplayName].GetValues(attribute.DotNetTypeEquivalent))
                {
                    newRow = outputTable.NewRow();
                    PutLDAPValueIntoCell(attribute, newRow, val);
                    AddUniqueIdentifiersToRowsHoldingMultiValueAttributeData(newRow, searchResultEntry);
                    outputTable.Rows.Add(newRow);
                }
            }
        }
    }
}
