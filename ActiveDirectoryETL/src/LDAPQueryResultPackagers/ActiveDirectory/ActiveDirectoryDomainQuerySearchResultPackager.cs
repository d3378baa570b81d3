/*
 * Turns LDAP search results into one DataTable whose columns are the requested attributes. The
 * constructor asks the attribute factory to build each attribute from the schema and sorts them
 * into single-valued and multi-valued lists; PackageSearchResultsIntoDataTable then adds the
 * columns, single-valued first, and walks every entry of every result collection. Each entry
 * yields one row holding its single-valued attributes, plus one more row per value of each
 * multi-valued attribute, carrying objectGUID and, when present, distinguishedName and
 * objectCategory so those rows can be tied back to their entry.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.ActiveDirectory;
using System.DirectoryServices.Protocols;
using System.Linq;
using ActiveDirectoryETL.LDAPAttributes.ActiveDirectory;
using System.Data;

namespace ActiveDirectoryETL.LDAPQueryResultPackagers.ActiveDirectory
{
    public class ActiveDirectoryDomainQuerySearchResultPackager
    {
        private readonly List<SearchResultEntryCollection> searchResultEntryCollections;

        private readonly ActiveDirectoryAttributeFactory activeDirectoryAttributeFactory;
        private readonly List<ADAttribute> singleValuedAttributes = new List<ADAttribute>();
        private readonly List<ADAttribute> multiValuedAttributes = new List<ADAttribute>();

        public ActiveDirectoryDomainQuerySearchResultPackager(
            List<SearchResultEntryCollection> searchResultEntryCollections, List<string> loadedAttributes,
            DirectoryContext schemaDirectoryContext)
        {
            this.searchResultEntryCollections = searchResultEntryCollections;
            // No string max length is passed, so string attributes without a schema upper range
            // get MaxLength 0.
            activeDirectoryAttributeFactory = new ActiveDirectoryAttributeFactory(schemaDirectoryContext);
            SplitOutSingleValuedFromMultivalued(loadedAttributes);
        }

        public DataTable PackageSearchResultsIntoDataTable()
        {
            var outputTable = CreateDataTableSchemaFromActiveDirectoryAttributeList();
            // Example: an entry with three memberOf values, where memberOf is multi-valued, adds 1
            // + 3 = 4 rows.
            foreach (var searchResultEntries in searchResultEntryCollections)
            {
                foreach (SearchResultEntry searchResultEntry in searchResultEntries)
                {
                    ProcessSingleValuedAttributes(searchResultEntry, outputTable);
                    ProcessMultiValuedAttributes(searchResultEntry, outputTable);
                }
            }

            return outputTable;
        }

        private void SplitOutSingleValuedFromMultivalued(ICollection<string> attributeNames)
        {
            // ADsPath is removed from the caller's own list, which the caller sees afterwards, and
            // it gets no column.
            attributeNames.Remove("ADsPath");

            foreach (var adAttribute in attributeNames
                .Select(attributeName => activeDirectoryAttributeFactory.CreateAttribute(attributeName)))
            {
                if (!adAttribute.IsMultiValue)
                    singleValuedAttributes.Add(adAttribute);
                else
                    multiValuedAttributes.Add(adAttribute);
            }
        }

        private DataTable CreateDataTableSchemaFromActiveDirectoryAttributeList()
        {
            var outputTable = new DataTable();
            foreach (var attribute in singleValuedAttributes)
            {
                // Column names are the attribute names, so a name requested twice makes the add
                // fail with a duplicate column.
                outputTable.Columns.Add(new DataColumn(attribute.Name, attribute.DotNetTypeEquivalent));
            }

            foreach (var attribute in multiValuedAttributes)
            {
                outputTable.Columns.Add(new DataColumn(attribute.Name, attribute.DotNetTypeEquivalent));
            }

            return outputTable;
        }

        private void ProcessSingleValuedAttributes(SearchResultEntry searchResultEntry, DataTable outputTable)
        {
            // The row is added even when the entry has none of the single-valued attributes,
            // leaving every column empty.
            var row = outputTable.NewRow();

            foreach (var adAttribute in singleValuedAttributes
                .Where(adAttribute => IsDataForColumnAvailable(searchResultEntry, adAttribute.Name)))
            {
                // Only the first value is used, which matches the schema's single-valued flag. The
                // binary ones are asked for as bytes, since the indexer hands out text for bytes
                // that read as UTF-8.
                var values = searchResultEntry.Attributes[adAttribute.Name];
                row[adAttribute.Name] = adAttribute.TranslateValueFromActiveDirectoryFormat(
                    adAttribute is GUIDTypeAttribute || adAttribute is ObjectSIDAttribute ? values.GetValues(typeof(byte[]))[0] : values[0]);
            }

            outputTable.Rows.Add(row);
        }

        private void ProcessMultiValuedAttributes(SearchResultEntry searchResultEntry, DataTable outputTable)
        {
            // Attributes missing from the entry are skipped, so no row is made for them.
            foreach (var adAttribute in multiValuedAttributes
                .Where(adAttribute => IsDataForColumnAvailable(searchResultEntry, adAttribute.Name)))
            {
                // Values can only be requested as text or bytes: the binary ones as bytes, the
                // rest as text, which the translator then turns into the attribute's .NET type.
                foreach (var multiValue in searchResultEntry.Attributes[adAttribute.Name]
                    .GetValues(adAttribute is GUIDTypeAttribute || adAttribute is ObjectSIDAttribute ? typeof(byte[]) : typeof(string)))
                {
                    var row = outputTable.NewRow();
                    row[adAttribute.Name] = adAttribute.TranslateValueFromActiveDirectoryFormat(multiValue);
                    // These identifiers need matching columns, so objectGUID must be among the
                    // loaded attributes, and every entry with a multi-valued value must carry
                    // objectGUID.
                    AddUniqueIdentifiersToRowsHoldingMultiValueAttributeData(row, searchResultEntry);
                    outputTable.Rows.Add(row);
                }
            }
        }

        private static bool IsDataForColumnAvailable(SearchResultEntry searchResultEntry, string columnName)
        {
            return searchResultEntry.Attributes.Contains(columnName);
        }

        private void AddUniqueIdentifiersToRowsHoldingMultiValueAttributeData(
            DataRow row, SearchResultEntry searchResultEntry)
        {
            // GetValues with byte[] returns the raw 16 bytes; the GUID is written in its string
            // form.
            var objectGUID = new Guid((byte[]) searchResultEntry.Attributes["objectGUID"].GetValues(typeof(byte[]))[0]);
            row["objectGUID"] = objectGUID.ToString(); // Uniqueidentifier (GUID)

            // distinguishedName and objectCategory are copied only when the entry has them, taking
            // their first value.
            if (searchResultEntry.Attributes.Contains("distinguishedName") &&
                searchResultEntry.Attributes.Contains("distinguishedName"))
            {
                row["distinguishedName"] = searchResultEntry.Attributes["distinguishedName"][0]; // LDAP Path, Unique too
            }

            if (searchResultEntry.Attributes.Contains("objectCategory") &&
                searchResultEntry.Attributes.Contains("objectCategory"))
            {
                row["objectCategory"] = searchResultEntry.Attributes["objectCategory"][0];
            }
        }
    }
}
