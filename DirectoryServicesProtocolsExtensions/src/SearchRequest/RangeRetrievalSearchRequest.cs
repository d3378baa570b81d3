/*
 * Reads every value of one attribute of one entry in chunks, using the ';range=low-high' attribute
 * option. The constructor sets up a base-scoped search that asks for range 0-*. Execute then
 * resends this same request after each reply, replacing its single requested attribute with the
 * next range, until the server returns an attribute name whose range ends in '*'. Because Execute
 * rewrites Attributes, the request changes with each call; SearchResultParser builds a new
 * instance for each expansion.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;

namespace DirectoryServicesProtocolsExtensions.SearchRequest
{
    public class RangeRetrievalSearchRequest : System.DirectoryServices.Protocols.SearchRequest
    {
        private readonly string rangeExpansionDirectiveTemplate;
        private readonly string initialExpansionDirective;

        public RangeRetrievalSearchRequest(string dn, string attribute)
        {
            if (string.IsNullOrEmpty(dn))
            {
                throw new ArgumentNullException("dn", "Base DN can't be null in RangeRetrievalSearchRequest");
            }

            if (string.IsNullOrEmpty(attribute))
            {
                throw new ArgumentNullException("attribute", "Attribute to expand can't be null in RangeRetrievalSearchRequest");
            }

            // Doubled braces survive this first Format as placeholders: attribute 'member' gives
            // 'member;range={0}-{1}', and the next line turns that into 'member;range=0-*'.
            rangeExpansionDirectiveTemplate = string.Format("{0};range={{0}}-{{1}}", attribute);
            initialExpansionDirective = string.Format(rangeExpansionDirectiveTemplate, 0, "*");
            var attributeAnyValueFilter = string.Format("({0}=*)", attribute);

            DistinguishedName = dn;
            Filter = attributeAnyValueFilter;
            Scope = SearchScope.Base;
            Attributes.AddRange(new[] { initialExpansionDirective });
        }

        public IEnumerable<string> Execute(System.DirectoryServices.Protocols.LdapConnection ldapConnection)
        {
            // Counts the values collected so far, which is also the low bound of the next range
            // requested.
            var valuePairIndex = 0;
            var attributeExpansionComplete = false;
            var list = new List<string>();
            var currentAttribute = initialExpansionDirective;

            while (true)
            {
                var searchResponse = (SearchResponse)ldapConnection.SendRequest(this);

                if(searchResponse == null)
                {
                    break;
                }

                if(searchResponse.Entries.Count != 1)
                {
                    break;
                }

                var searchResult = searchResponse.Entries[0];
                var howManyValuesAttributeHas = 0;
                
                if(searchResult.Attributes.AttributeNames != null)
                {
                    // The last name returned wins and carries the range of the values sent back; a
                    // name such as 'member;range=1500-*' has a '*' past index 0 and so sets
                    // attributeExpansionComplete.
                    foreach (string attribute in searchResult.Attributes.AttributeNames)
                    {
                        currentAttribute = attribute;
                        attributeExpansionComplete = currentAttribute.IndexOf("*", 0, StringComparison.Ordinal) > 0;
                        howManyValuesAttributeHas = searchResult.Attributes[currentAttribute].Count;
                    }
                }

                foreach (string groupMemberValue in searchResult.Attributes[currentAttribute].GetValues(typeof(string)))
                {
                    list.Add(groupMemberValue);
                    valuePairIndex++;
                }

                if(attributeExpansionComplete)
                {
                    break;
                }
                
                // After a first chunk of 1500 values, valuePairIndex and howManyValuesAttributeHas
                // are both 1500, so the next request is 'member;range=1500-3000'.
                currentAttribute = string.Format(rangeExpansionDirectiveTemplate, valuePairIndex, valuePairIndex + howManyValuesAttributeHas);
                
                Attributes.Clear();
                Attributes.Add(currentAttribute);
            }
            
            return list;
        }
    }
}
