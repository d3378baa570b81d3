using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.DirectoryServices.Protocols;
using DirectoryServicesProtocolsExtensions.MetaData;

namespace DirectoryServicesProtocolsExtensions.SearchResult
{
    /// <summary>
    /// Flattens one entry into rows. Single-valued attributes share one row, and each value of a
    /// multi-valued attribute gets its own row carrying the primary key.
    /// </summary>
    public static class SearchResultToDataTable
    {
        /// <summary>
        /// The cache
        /// </summary>
        private static readonly ConcurrentDictionary<string, LdapAttributeMetaMap> Cache = new ConcurrentDictionary<string, LdapAttributeMetaMap>();

        /// <summary>
        /// Converts a Active Directory SearchResultEntry into a DataTable.
        /// </summary>
        /// <param name="searchResultEntry">The search result entry.</param>
        /// <param name="ldapConnection">The LDAP connection.</param>
        /// <param name="ldapMetaMapFactory">The LDAP meta map factory.</param>
        /// <param name="resultDataTable">The result data table.</param>
        /// <param name="primaryKey">The primary key.</param>
        /// <exception cref="System.ArgumentNullException">resultDataTable</exception>
        public static void ToDataTable(this SearchResultEntry searchResultEntry, System.DirectoryServices.Protocols.LdapConnection ldapConnection, LdapMetaMapFactory ldapMetaMapFactory, DataTable resultDataTable, string primaryKey)
        {
            // The key column must exist before any rows are built, because every row written below
            // sets it.
            if (resultDataTable.Columns[primaryKey] == null)
                throw new ArgumentNullException("resultDataTable","LdapPrimaryKeyEquivalentAttribute is a mandatory field, but was not found in the resulting data table");

            if (searchResultEntry.Attributes.Values == null)
                return;

            var searchResultParser = new SearchResultParser(ldapConnection);

            bool noSingleValuedAttributeFound = true;
            DataRow primaryRow = resultDataTable.NewRow();

            LdapAttributeMetaMap primaryKeyMapping = GetLdapToDotNetMetaMap(ldapConnection, ldapMetaMapFactory, primaryKey);
            // This reads the key's first value directly, so an entry without the key attribute
            // throws here.
            object primaryKeyValue = GetPrimaryKeyValue(searchResultEntry, primaryKey, primaryKeyMapping);

            foreach (DirectoryAttribute attribute in searchResultEntry.Attributes.Values)
            {
                LdapAttributeMetaMap ldapToDotNetMetaMap = GetLdapToDotNetMetaMap(ldapConnection, ldapMetaMapFactory, attribute.Name);
                
                // Any single-valued attribute switches on the shared row, so an entry made only of
                // multi-valued attributes adds no row of its own.
                if (!ldapToDotNetMetaMap.IsMultiValued)
                {
                    noSingleValuedAttributeFound = false;
                    primaryRow[attribute.Name] = searchResultParser.GetSingleValuedAttributeData(ldapToDotNetMetaMap, attribute);
                    continue;
                }

                var attributeData = searchResultParser.GetMultiValuedAttributeData(ldapToDotNetMetaMap, attribute, searchResultEntry.DistinguishedName);
                foreach (var value in attributeData)
                {
                    var attributeRow = resultDataTable.NewRow();

                    //Fabricate a PK if the search returned multivalued attributes
                    attributeRow[primaryKey] = primaryKeyValue;

                    // The column name has its range suffix stripped to match the columns built
                    // from the schema.
                    attributeRow[SearchResultParser.StripExpansionDirectiveFromAttributeNameIfPresent(attribute.Name)] = value;

                    resultDataTable.Rows.Add(attributeRow);
                }
            }

            if (!noSingleValuedAttributeFound)
            {
                // The key is set on the shared row only after the loop, so the row is added once,
                // with the key filled in.
                primaryRow[primaryKey] = primaryKeyValue;
                resultDataTable.Rows.Add(primaryRow);
            }
        }

        /// <summary>
        /// Gets the LDAP to dot net meta map.
        /// </summary>
        /// <param name="ldapConnection">The LDAP connection.</param>
        /// <param name="ldapMetaMapFactory">The LDAP meta map factory.</param>
        /// <param name="attributeName">Name of the attribute.</param>
        private static LdapAttributeMetaMap GetLdapToDotNetMetaMap(System.DirectoryServices.Protocols.LdapConnection ldapConnection, LdapMetaMapFactory ldapMetaMapFactory, string attributeName)
        {
            LdapAttributeMetaMap ldapToDotNetMetaMap;
            if (Cache.ContainsKey(attributeName))
            {
                ldapToDotNetMetaMap = Cache[attributeName];
            }
            else
            {
                // The name is stripped before the lookup, so "member;range=..." resolves to the
                // schema entry for "member".
                ldapToDotNetMetaMap = LdapConnection.Schema.GetAttributeMetaData(ldapConnection, SearchResultParser.StripExpansionDirectiveFromAttributeNameIfPresent(attributeName), ldapMetaMapFactory);
                try
                {
                    // The cache is shared by every thread; two callers may both miss it, and the
                    // second TryAdd then keeps the map already cached.
                    Cache.TryAdd(attributeName, ldapToDotNetMetaMap);
                }
                catch (ArgumentException)
                {
                    // TryAdd does not throw on a dup, and the concurrent cache needs no other lock
                    // or volatile type structure around it
                }
            }
            return ldapToDotNetMetaMap;
        }

        /// <summary>
        /// Gets the primary key value.
        /// </summary>
        /// <param name="searchResultEntry">The search result entry.</param>
        /// <param name="primaryKey">The primary key.</param>
        /// <param name="primaryKeyMetaMapping">The primary key meta mapping.</param>
        private static object GetPrimaryKeyValue(SearchResultEntry searchResultEntry, string primaryKey, LdapAttributeMetaMap primaryKeyMetaMapping)
        {
            object primaryKeyValue;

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
