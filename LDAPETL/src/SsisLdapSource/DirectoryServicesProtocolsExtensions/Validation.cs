/*
 * Checks a search request before it runs and throws an exception on the first problem found.
 * PreExecuteTest checks the base DN first and then the schema. Both checks are extension methods
 * on SearchRequest and can also be called on their own. The base DN check sends its own base-scope
 * search on the given connection. The schema check looks up each requested attribute through the
 * given factory.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.Linq;
using System.Text;
using DirectoryServicesProtocolsExtensions.MetaData;
using DirectoryServicesProtocolsExtensions.LdapConnection;

namespace SsisLdapSource.DirectoryServicesProtocolsExtensions
{
    public static class Validation
    {
        /// <summary>
        /// Checks the base DN, then that every requested attribute is in the schema; either failure
        /// throws.
        /// </summary>
        public static void PreExecuteTest(this SearchRequest searchRequest, LdapConnection ldapConnection, LdapMetaMapFactory ldapMetaMapFactory)
        {
            TestConnectionToBaseDN(searchRequest, ldapConnection);

            List<string> undefinedAttributes;
            // The out list is not used here, because a non-empty list has already thrown before
            // this call returns.
            AreSuppliedAttributesDefinedInSchema(searchRequest, ldapConnection, ldapMetaMapFactory, out undefinedAttributes);
        }

        public static void TestConnectionToBaseDN(this SearchRequest searchRequest, LdapConnection ldapConnection)
        {
            // Only the DN is copied, so the original request's filter and attributes play no part
            // in this probe.
            var baseDNValidationRequest = new SearchRequest { DistinguishedName = searchRequest.DistinguishedName, Scope = SearchScope.Base };
            var baseDNResponse= (SearchResponse)ldapConnection.SendRequest(baseDNValidationRequest);

            // A null response is taken as success; only a response carrying an error message
            // fails.
            if(baseDNResponse != null && baseDNResponse.ErrorMessage != null)
            {
                throw new Exception($"{searchRequest.DistinguishedName} Base DN specified in the query could not be located");
            }
        }

        public static void AreSuppliedAttributesDefinedInSchema(this SearchRequest searchRequest, LdapConnection ldapConnection, LdapMetaMapFactory ldapMetaMapFactory, out List<string> undefinedAttributes)
        {
            // An attribute counts as undefined when the schema lookup returns no metadata for it.
            undefinedAttributes = searchRequest.Attributes.Cast<string>().Where(attribute => Schema.GetAttributeMetaData(ldapConnection, attribute, ldapMetaMapFactory) == null).ToList();

            // A request with no attributes passes, since nothing can be undefined.
            if (undefinedAttributes.Count != 0)
            {
                var attributeNotFoundMessage = new StringBuilder();
                attributeNotFoundMessage.Append("Some attributesToLoad specified in the query could not be found in the Active Directory Schema (");

                foreach (var attribute in undefinedAttributes)
                {
                    // Each name is followed by a space, so missing "foo" and "bar" read as "(foo
                    // bar )".
                    attributeNotFoundMessage.Append(attribute + " ");
                }

                attributeNotFoundMessage.Append(")");
                throw new Exception(attributeNotFoundMessage.ToString());
            }
        }
    }
}
