using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.DirectoryServices.Protocols;
using DirectoryServicesProtocolsExtensions.MetaData;
using DirectoryServicesProtocolsExtensions.LdapConnection;

namespace SsisLdapSource.DirectoryServicesProtocolsExtensions
{
    /// <summary>
    /// Flattens one entry into rows: a parent row of single-valued attributes plus one row per
    /// multi-valued value.
    /// </summary>
    public static class SearchResultToDataTable
    {
        // Dynamic language extension methods are in themselves anothema, but I can't think of a cleaner way to restrict access
        // to unmapped attributes other than abstracting the whole datatable building construct
        private static readonly ConcurrentDictionary<string, LdapAttributeMetaMap> Cache = new ConcurrentDictionary<string, LdapAttributeMetaMap>();

        public static void ToDataTable(this SearchResultEntry searchResultEntry, LdapConnection ldapConnection, LdapMetaMapFactory ldapMetaMapFactory, DataTable resultDataTable, string primaryKey)
        {
            // The key column is needed to join each value row back to its parent row.
            if (resultDataTable.Columns[primaryKey] == null)
            {
                throw new ArgumentNullException(nameof(resultDataTable), "LdapPrimaryKeyEquivalentAttribute is a mandatory field, but was not found in the resulting data table");
            }

            if(searchResultEntry.Attributes.Values == null)
            {
                return;
            }

            var searchResultParser = new SearchResultParser(ldapConnection);

            // Will be true until a single-valued attribute is found
            // Single valued attribue values are processed immediately, multi-valued attributes are iterated over a sub result set
            var noSingleValuedAttributeFound = true;

            var newDataRow = resultDataTable.NewRow();
            var ldapToDotNetMetaMap = GetLdapToDotNetMetaMap(ldapConnection, ldapMetaMapFactory, primaryKey);
            // Read before the loop so every value row carries the same key.
            var primaryKeyValue = GetPrimaryKeyValue(searchResultEntry, primaryKey, ldapToDotNetMetaMap);

            foreach (DirectoryAttribute attribute in searchResultEntry.Attributes.Values)
            {
                ldapToDotNetMetaMap = GetLdapToDotNetMetaMap(ldapConnection, ldapMetaMapFactory, attribute.Name);
                
                // Single valued attribute values are handled first, they are placed in the parent row
                if(ldapToDotNetMetaMap.IsMultiValued == false)
                {
                    noSingleValuedAttributeFound = false;
                    // Writes under the returned name, so the column must have that exact name.
                    newDataRow[attribute.Name] = searchResultParser.GetSingleValuedAttributeData(ldapToDotNetMetaMap,attribute);
                    continue;
                }

                var attributeValuesFromLdap = searchResultParser.GetMultiValuedAttributeData(ldapToDotNetMetaMap, attribute, searchResultEntry.DistinguishedName);

                // For multi-valued attributes, a sub result set is created, one row per attribute value. The primary key
                // like that of the parent result set is the join key, while the newly acquired attribute and attribute value
                // are inserted into the sub result set
                foreach (var ldapAttributeValue in attributeValuesFromLdap)
                {
                    var newRowForMultivaluedAttributeResultSet = resultDataTable.NewRow();
                    // Each value row holds only the key and this one value; every other column
                    // stays null.
                    newRowForMultivaluedAttributeResultSet[primaryKey] = primaryKeyValue;

                    var attributeNameMinusExpansionDirective =
                        SearchResultParser.StripExpansionDirectiveFromAttributeNameIfPresent(attribute.Name);
                    newRowForMultivaluedAttributeResultSet[attributeNameMinusExpansionDirective] = ldapAttributeValue;
                    resultDataTable.Rows.Add(newRowForMultivaluedAttributeResultSet);
                }
            }

            // For objects that have at least one single-valued attribute, add the parent row that holds all single
            // values contained within the parent result that was created above
            if(!noSingleValuedAttributeFound)
            {
                newDataRow[primaryKey] = primaryKeyValue;
                // An entry with only multi-valued attributes gets no parent row.
                resultDataTable.Rows.Add(newDataRow);
            }
        }

        private static LdapAttributeMetaMap GetLdapToDotNetMetaMap(LdapConnection ldapConnection, LdapMetaMapFactory ldapMetaMapFactory, string attributeName)
        {
            LdapAttributeMetaMap ldapToDotNetMetaMap;

            // A null metadata result is cached as well, so a name not found in the schema is never
            // looked up again.
            if (Cache.ContainsKey(attributeName))
            {
                ldapToDotNetMetaMap = Cache[attributeName];
            }
            else
            {
                // The attribute 'returned' in DirectoryAttribute.Name property contains the ;rangeformatter directive, need to strip that off to get
                // the attribute name which will subsequently be used to look up the attribute in the schema.
                var strippedAttributeName = SearchResultParser.StripExpansionDirectiveFromAttributeNameIfPresent(attributeName);

                ldapToDotNetMetaMap = Schema.GetAttributeMetaData(ldapConnection, strippedAttributeName, ldapMetaMapFactory);

                // The cache is shared by every thread; a duplicate key from a concurrent add is
                // ignored, and the value already cached is kept.
                try // Cache for future executions of this step
                {
                    Cache.TryAdd(attributeName, ldapToDotNetMetaMap);
                }
                catch (ArgumentException)
                {
                }
            }
            return ldapToDotNetMetaMap;
        }

        private static object GetPrimaryKeyValue(SearchResultEntry searchResultEntry, string primaryKey, LdapAttributeMetaMap primaryKeyMetaMapping)
        {
            object primaryKeyValue;

            // The first value is read as the mapped raw type, and goes to the decoder when there
            // is one.
            if (primaryKeyMetaMapping.SemanticValueConversionFunction != null)
            {
                primaryKeyValue = primaryKeyMetaMapping.SemanticValueConversionFunction(searchResultEntry.Attributes[primaryKey].GetValues(primaryKeyMetaMapping.RawDotNetTypeEquivalent)[0]);
            }
            else
            {
                primaryKeyValue = searchResultEntry.Attributes[primaryKey].GetValues(primaryKeyMetaMapping.RawDotNetTypeEquivalent)[0];
            }

            return primaryKeyValue;
        }
    }
}
