using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using DirectoryServicesProtocolsExtensions.MetaData;
using DirectoryServicesProtocolsExtensions.SearchRequest;

namespace DirectoryServicesProtocolsExtensions.SearchResult
{
    /// <summary>
    /// Converts search-result attributes into .NET values using their meta maps. It keeps a
    /// connection so it can send the extra range queries that large attributes need.
    /// </summary>
    public class SearchResultParser
    {
        /// <summary>
        /// The LDAP connection
        /// </summary>
        private readonly System.DirectoryServices.Protocols.LdapConnection ldapConnection;

        /// <summary>
        /// Initializes a new instance of the <see cref="SearchResultParser" /> class.
        /// </summary>
        /// <param name="ldapConnection">The LDAP connection.</param>
        public SearchResultParser(System.DirectoryServices.Protocols.LdapConnection ldapConnection)
        {
            this.ldapConnection = ldapConnection;
        }

        /// <summary>
        /// Gets the single valued attribute from a search result. The ldapToDotNetMetaMap object, supplied by the LDAP MetaMapFactorys is used to type the attribute value
        /// and apply a conversion function if defined in the ldapToDotNetMetaMap object.
        /// </summary>
        /// <param name="ldapToDotNetMetaMap">The LDAP to dot net meta map.</param>
        /// <param name="attribute">The attribute.</param>
        public object GetSingleValuedAttributeData(LdapAttributeMetaMap ldapToDotNetMetaMap,
            DirectoryAttribute attribute)
        {
            if (ldapToDotNetMetaMap.SemanticValueConversionFunction == null)
                return attribute.GetValues(ldapToDotNetMetaMap.RawDotNetTypeEquivalent)[0];
            return ldapToDotNetMetaMap.SemanticValueConversionFunction(
                attribute.GetValues(ldapToDotNetMetaMap.RawDotNetTypeEquivalent)[0]);
        }

        /// <summary>
        /// Gets the multi valued attribute data from a search result. The ldapToDotNetMetaMap object, supplied by the LDAP MetaMapFactorys is used to type the attribute values
        /// and apply a conversion function if defined in the ldapToDotNetMetaMap object.
        /// </summary>
        /// <param name="ldapToDotNetMetaMap">The LDAP to dot net meta map.</param>
        /// <param name="attribute">The attribute.</param>
        /// <param name="directoryEntryDN">The directory entry DN.</param>
        public IList GetMultiValuedAttributeData(LdapAttributeMetaMap ldapToDotNetMetaMap, DirectoryAttribute attribute, string directoryEntryDN)
        {
            // The list is typed to the semantic type, so the conversion function must return that
            // type or Add will throw.
            IList attributeValuesList = MakeGenericIListFromMultivalueAttribute(ldapToDotNetMetaMap);

            // An attribute that may need expansion and arrives with zero values is the sign that
            // the server withheld them. Those values are fetched by range queries instead.
            if (ldapToDotNetMetaMap.ExpansionMayBeRequired &&
                attribute.GetValues(ldapToDotNetMetaMap.RawDotNetTypeEquivalent).Length == 0)
            {
                PerformExpandedEnumeration(ldapToDotNetMetaMap, directoryEntryDN, attributeValuesList);
                return attributeValuesList;
            }

            // Values go into the list in server order.
            PerformEnumeration(ldapToDotNetMetaMap, attribute, attributeValuesList);
            return attributeValuesList;
        }

        /// <summary>
        /// Performs the specific to active directory enumeration of multi-valued attributes
        /// </summary>
        /// <param name="ldapToDotNetMetaMap">The LDAP to dot net meta map.</param>
        /// <param name="attribute">The attribute.</param>
        /// <param name="attributeValuesList">The attribute values list.</param>
        private void PerformEnumeration(LdapAttributeMetaMap ldapToDotNetMetaMap, DirectoryAttribute attribute,
            IList attributeValuesList)
        {
            object[] attributeValues = attribute.GetValues(ldapToDotNetMetaMap.RawDotNetTypeEquivalent);
            for (int i = 0; i < attributeValues.Length; i++)
            {
                object convertedValue = attributeValues[i];
                attributeValuesList.Add(ldapToDotNetMetaMap.SemanticValueConversionFunction != null
                    ? ldapToDotNetMetaMap.SemanticValueConversionFunction(convertedValue)
                    : convertedValue);
            }
        }

        /// <summary>
        /// Performs a search request to properly load an attribute which has 1500+ values in AD. On Directory Entries which have 1500+ values of an attribute, AD will
        /// return the attribute name and zero (0) values. Active Directory exposes a funny little directive that allows you tell AD to return a certain range of values
        /// for an attribute with 1500+ values. To make this usable, we execute an arbitrary amount of search requests to retrieve all values and apply translations to the 
        /// result set without breaking a sweat.
        /// </summary>
        /// <param name="ldapToDotNetMetaMap">The LDAP to dot net meta map.</param>
        /// <param name="directoryEntryDN">The directory entry DN.</param>
        /// <param name="attributeValuesList">The attribute values list.</param>
        private void PerformExpandedEnumeration(LdapAttributeMetaMap ldapToDotNetMetaMap, string directoryEntryDN, IList attributeValuesList)
        {
            // The range search is keyed on the display name from the meta map, not on the returned
            // attribute name, which may carry a range suffix.
            var rrSearch = new RangeRetrievalSearchRequest(directoryEntryDN, ldapToDotNetMetaMap.LdapDisplayName);
            // This loop assumes the range search yields strings; any other value type would fail
            // the cast in the foreach.
            foreach (string value in rrSearch.Execute(ldapConnection))
            {
                attributeValuesList.Add(ldapToDotNetMetaMap.SemanticValueConversionFunction != null
                    ? ldapToDotNetMetaMap.SemanticValueConversionFunction(value)
                    : value);
            }
        }

        /// <summary>
        /// Makes the generic I list from multivalue attribute.
        /// </summary>
        /// <param name="ldapAttributeMetaMap">The LDAP attribute meta map.</param>
        private IList MakeGenericIListFromMultivalueAttribute(LdapAttributeMetaMap ldapAttributeMetaMap)
        {
            // A List of the semantic type, or the raw type when none is given, is created at
            // runtime so the values stay strongly typed.
            Type genericType = typeof (List<>).MakeGenericType(new[]
            {
                ldapAttributeMetaMap.SemanticDotNetTypeEquivalent ?? ldapAttributeMetaMap.RawDotNetTypeEquivalent
            });
            return (IList) Activator.CreateInstance(genericType);
        }

        /// <summary>
        /// Removes be expansion directive from attribute named returned from server. On multivalue attributes where the count exceeds 1500, active directory will not return data
        /// rather it will return the attribute with 0 values and an expansion directive. This function strips the expansion directive so that we can properly look up information
        /// in the scheme.
        /// </summary>
        /// <param name="attributeNameWithExpansionDirective">The attribute name with expansion directive.</param>
        public static string StripExpansionDirectiveFromAttributeNameIfPresent(string attributeNameWithExpansionDirective)
        {
            // Everything after the first semicolon is dropped, for example "member;range=0-1499"
            // becomes "member". Names without ";range=", along with null or empty names, are
            // returned unchanged.
            return 
                !string.IsNullOrEmpty(attributeNameWithExpansionDirective) 
                && attributeNameWithExpansionDirective.Contains(";range=")
                    ? attributeNameWithExpansionDirective.Split(';')[0]
                    : attributeNameWithExpansionDirective;
        }


    }
}
