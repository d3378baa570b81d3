/*
 * Turns a returned DirectoryAttribute into .NET values as its LdapAttributeMetaMap describes:
 * values are read as the map's raw type and passed through the map's conversion function when it
 * has one. Single-valued attributes yield their first value, and multi-valued ones fill a List<T>
 * typed by the semantic type, or by the raw type when there is none. When the map allows expansion
 * and no values came back, the values are fetched again in ranges through
 * RangeRetrievalSearchRequest over the held connection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using DirectoryServicesProtocolsExtensions.MetaData;
using DirectoryServicesProtocolsExtensions.SearchRequest;

namespace SsisLdapSource.DirectoryServicesProtocolsExtensions
{
    public class SearchResultParser
    {
        /// <summary>
        /// Used only to send range retrieval requests for multi-valued attributes.
        /// </summary>
        private readonly LdapConnection ldapConnection;

        public SearchResultParser(LdapConnection ldapConnection)
        {
            this.ldapConnection = ldapConnection;
        }

        /// <summary>
        /// Reads only the first value; an attribute with no values makes the [0] index throw
        /// IndexOutOfRangeException.
        /// </summary>
        public object GetSingleValuedAttributeData(LdapAttributeMetaMap ldapToDotNetMetaMap, DirectoryAttribute attribute)
        {
            if (ldapToDotNetMetaMap.SemanticValueConversionFunction == null)
            {
                return attribute.GetValues(ldapToDotNetMetaMap.RawDotNetTypeEquivalent)[0];
            }

            return ldapToDotNetMetaMap.SemanticValueConversionFunction(attribute.GetValues(ldapToDotNetMetaMap.RawDotNetTypeEquivalent)[0]);
        }
        
        public IList GetMultiValuedAttributeData(LdapAttributeMetaMap ldapToDotNetMetaMap, DirectoryAttribute attribute, string directoryEntryDN)
        {
            var attributeValuesList = MakeGenericIListFromMultivalueAttribute(ldapToDotNetMetaMap);
            
            // SearchResponse.Entries.Count == 0 && DirectoryAttribute.Count == 0 would normally indicate no results
            // for a ranged retrieval operation, this is how AD tells the client the search has been completed. 
            if (ldapToDotNetMetaMap.ExpansionMayBeRequired && attribute.GetValues(ldapToDotNetMetaMap.RawDotNetTypeEquivalent).Length == 0)
            {
                PerformExpandedEnumeration(ldapToDotNetMetaMap, directoryEntryDN, attributeValuesList);
            }
            else // No Expansion Required, enumerate attribute values
            {
                PerformEnumeration(ldapToDotNetMetaMap, attribute, attributeValuesList);
            }

            return attributeValuesList;
        }

        private void PerformEnumeration(LdapAttributeMetaMap ldapToDotNetMetaMap, DirectoryAttribute attribute, IList attributeValuesList)
        {
            foreach (object value in attribute.GetValues(ldapToDotNetMetaMap.RawDotNetTypeEquivalent))
            {
                attributeValuesList.Add(ldapToDotNetMetaMap.SemanticValueConversionFunction != null ? ldapToDotNetMetaMap.SemanticValueConversionFunction(value) : value);
            }
        }

        private void PerformExpandedEnumeration(LdapAttributeMetaMap ldapToDotNetMetaMap, string directoryEntryDN, IList attributeValuesList)
        {
            var expandThisAttribute = new RangeRetrievalSearchRequest(directoryEntryDN, ldapToDotNetMetaMap.LdapDisplayName);

            foreach (var expandedAttributeValue in expandThisAttribute.Execute(ldapConnection))
            {
                // Range retrieval returns values read as strings, so the conversion function, or
                // the list, gets strings whatever the map's raw type is.
                var value = ldapToDotNetMetaMap.SemanticValueConversionFunction != null ? ldapToDotNetMetaMap.SemanticValueConversionFunction(expandedAttributeValue) : expandedAttributeValue;
                attributeValuesList.Add(value);
            }
        }

        private IList MakeGenericIListFromMultivalueAttribute(LdapAttributeMetaMap ldapAttributeMetaMap)
        {
            // For example, a map with no semantic type and a raw type of string gives a
            // List<string>, and adding a value of any other type to that list throws
            // ArgumentException.
            var listType = typeof (List<>).MakeGenericType(ldapAttributeMetaMap.SemanticDotNetTypeEquivalent ?? ldapAttributeMetaMap.RawDotNetTypeEquivalent);
            return (IList) Activator.CreateInstance(listType);
        }

        /// <summary>
        /// 'member;range=0-1499' becomes 'member'. The split keeps everything before the first ';',
        /// so any other option before the range is dropped too, and names without ';range=' come
        /// back unchanged, null included.
        /// </summary>
        public static string StripExpansionDirectiveFromAttributeNameIfPresent(string attributeNameWithExpansionDirective)
        {
            if (!string.IsNullOrEmpty(attributeNameWithExpansionDirective) && attributeNameWithExpansionDirective.Contains(";range="))
            {
                return attributeNameWithExpansionDirective.Split(';')[0];
            }

            return attributeNameWithExpansionDirective;
        }
    }
}
