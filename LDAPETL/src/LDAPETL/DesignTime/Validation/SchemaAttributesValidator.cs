/*
 * Confirms that every attribute named in the data search request exists in the directory schema.
 * The schema discovery request runs as a paged search over the given connection, and the
 * LDAPDisplayName of each returned entry is gathered. The supplied names left over after a
 * case-insensitive set difference are joined into a single exception message. The connection and
 * both requests come from the caller and are used as given.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.Linq;
using System.Text;
using LDAPETL.LDAP.Data;

namespace LDAPETL.DesignTime.Validation
{
    public class SchemaAttributesValidator
    {
        private readonly LdapConnection ldapConnection;
        private readonly SearchRequest schemaMetaDiscoverySearchRequest;
        private readonly SearchRequest dataSearchRequest;

        public SchemaAttributesValidator(LdapConnection ldapConnection, 
            SearchRequest schemaMetaDiscoverySearchRequest, 
            SearchRequest dataSearchRequest)
        {
            this.ldapConnection = ldapConnection;
            this.schemaMetaDiscoverySearchRequest = schemaMetaDiscoverySearchRequest;
            this.dataSearchRequest = dataSearchRequest;
        }

        public void Validate()
        {
            // Copying the StringCollection into an array gives a typed sequence for Except.
            var suppliedAttributes = new string[dataSearchRequest.Attributes.Count];
            dataSearchRequest.Attributes.CopyTo(suppliedAttributes, 0);
            var attributesFoundInTheDirectory = QueryForRequestedAttributes().ToList();
            // Except is set-based and, as directory attribute names are, case-insensitive, so
            // repeated supplied names are reported once.
            var attributesNotFoundInTheDirectory = suppliedAttributes.Except(attributesFoundInTheDirectory, StringComparer.OrdinalIgnoreCase);
            var stringBuilder = new StringBuilder();
            // Example: supplied cn, Mail, foo against schema names cn, mail leaves only foo, so
            // the message ends with "foo ".
            foreach (string suppliedAttribute in attributesNotFoundInTheDirectory)
            {
                stringBuilder.AppendFormat("{0} ", suppliedAttribute);
            } 
            // An empty builder means every name matched; the prefix is added only once something
            // is missing.
            if (stringBuilder.Length > 0)
            {
                    stringBuilder.Insert(0, "Some attributes you specified in the AttributesToLoad property were not located in the Directory:");
                    throw new Exception(stringBuilder.ToString());
            }
        }

        private IEnumerable<string> QueryForRequestedAttributes()
        {
            var searchResultPages = LDAPQueryInvoker.PagedSearch(ldapConnection, schemaMetaDiscoverySearchRequest);
            var attributesToLoad = new List<string>();
            foreach (SearchResultEntryCollection searchResultEntryCollectionPage in searchResultPages)
            {
                // Each schema entry must carry LDAPDisplayName with at least one value; only the
                // first value is taken.
                attributesToLoad.AddRange(from SearchResultEntry searchResultEntry in searchResultEntryCollectionPage select searchResultEntry.Attributes["LDAPDisplayName"][0].ToString());  
            }
            return attributesToLoad;
        }  
    }
}
