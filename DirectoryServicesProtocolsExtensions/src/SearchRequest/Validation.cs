using System;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.Linq;
using System.Text;
using DirectoryServicesProtocolsExtensions.MetaData;
using DirectoryServicesProtocolsExtensions.LdapConnection;

namespace DirectoryServicesProtocolsExtensions.SearchRequest
{
    /// <summary>
    /// Extension methods to perform validation of a System.DirectoryServices.Protocols.SearchRequest object
    /// </summary>
    public static class Validation
    {
        /// <summary>
        /// Performs Pre-Execution Validation.
        /// </summary>
        /// <param name="searchRequest">The search request.</param>
        /// <param name="ldapConnection">The LDAP connection.</param>
        /// <param name="ldapMetaMapFactory">The LDAP meta map factory.</param>
        public static void PreExecuteTest(this System.DirectoryServices.Protocols.SearchRequest searchRequest, System.DirectoryServices.Protocols.LdapConnection ldapConnection, LdapMetaMapFactory ldapMetaMapFactory)
        {
            // The base DN check runs first, so an unreachable base is reported before any schema
            // lookups are made.
            TestConnectionToBaseDN(searchRequest, ldapConnection);

            List<string> unDefinedAttributes;
            // The list of undefined attributes is discarded here; this call is made only for the
            // exception it throws.
            AreSuppliedAttributesDefinedInSchema(searchRequest, ldapConnection, ldapMetaMapFactory, out unDefinedAttributes);
        }

        /// <summary>
        /// Tests the connection to base DN
        /// </summary>
        /// <param name="searchRequest">The search request.</param>
        /// <param name="ldapConnection">The LDAP connection.</param>
        public static void TestConnectionToBaseDN(this System.DirectoryServices.Protocols.SearchRequest searchRequest, System.DirectoryServices.Protocols.LdapConnection ldapConnection)
        {
            // A base-scope search reads only the base object itself, which is enough to show that
            // the DN exists.
            var searchRequestBaseTest = new System.DirectoryServices.Protocols.SearchRequest {DistinguishedName = searchRequest.DistinguishedName, Scope = SearchScope.Base};
            var searchRequestResponse = (SearchResponse)ldapConnection.SendRequest(searchRequestBaseTest);
            // Only a response with a non-null ErrorMessage is treated as missing; a null response
            // passes the check.
            if (searchRequestResponse != null && searchRequestResponse.ErrorMessage != null)
                throw new Exception(string.Format("{0} Base DN specified in the query could not be located", searchRequest.DistinguishedName));
        }

        /// <summary>
        /// Ares the supplied attributes defined in schema.
        /// </summary>
        /// <param name="searchRequest">The search request.</param>
        /// <param name="ldapConnection">The LDAP connection.</param>
        /// <param name="ldapMetaMapFactory">The LDAP meta map factory.</param>
        /// <param name="undefinedAttributes">The undefined attributes.</param>
        public static void AreSuppliedAttributesDefinedInSchema(this System.DirectoryServices.Protocols.SearchRequest searchRequest, System.DirectoryServices.Protocols.LdapConnection ldapConnection, LdapMetaMapFactory ldapMetaMapFactory, out List<string> undefinedAttributes)
        {
            // Attributes are cast to string, so a request that holds non-string attribute entries
            // throws here.
            undefinedAttributes = searchRequest.Attributes.Cast<string>().Where(attribute => LdapConnection.Schema.GetAttributeMetaData(ldapConnection, attribute, ldapMetaMapFactory) == null).ToList();
            if (undefinedAttributes.Count != 0)
            {
                var exceptionStringBuilder = new StringBuilder();
                // All missing names go into one message, each followed by a space, so callers see
                // every problem at once.
                exceptionStringBuilder.Append("Some attributesToLoad specified in the query could not be found in the Active Directory Schema (");

                foreach (var attribute in undefinedAttributes)
                {
                    exceptionStringBuilder.Append(attribute + " ");
                }
                
                exceptionStringBuilder.Append(")");
                throw new Exception(exceptionStringBuilder.ToString());
            }
        }
    }
}
