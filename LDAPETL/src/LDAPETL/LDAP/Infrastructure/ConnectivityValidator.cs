/*
 * Checks that a directory can be reached and that a search base answers before data is read.
 * IsHostOrDomainAccessible binds the connection and maps the unavailable-server error to a message
 * naming the directory. IsNamingContextAccessible previews one entry of the given request and
 * turns an empty result or a missing-object error into a message saying whether the data base or
 * the schema base was at fault. Errors are matched by exact message text, and any other error is
 * rethrown as a new exception of the same type with the same message.
 */
using System;
using System.DirectoryServices.Protocols;
using System.Linq;
using System.Text;
using LDAPETL.LDAP.Data;


namespace LDAPETL.LDAP.Infrastructure
{
    public static class ConnectivityValidator
    {
        /// <summary>
        /// One previewed record is enough to show that the base exists.
        /// </summary>
        private const int NumberOfRecordsToPreview = 1;

        public static void IsHostOrDomainAccessible(LdapConnection ldapConnection)
        {
            try
            {
                ldapConnection.Bind(); 
            }
            catch (LdapException e)
            {
                if(e.Message.Equals("The LDAP server is unavailable."))
                {
                    throw new Exception("The LDAP server is unavailable:" + ldapConnection.Directory);
                }
                else
                {
                    throw new LdapException(e.Message);
                }
            }        
        }

        public static void IsNamingContextAccessible(LdapConnection ldapConnection, SearchRequest searchRequestGeneratedFromUserInput, NamingContextType namingContextType)
        {
            System.Collections.Generic.List<SearchResultEntryCollection> searchResultEntryCollection = null;
            try
            {
                searchResultEntryCollection = LDAPQueryInvoker.PreviewSearch(ldapConnection, searchRequestGeneratedFromUserInput, NumberOfRecordsToPreview);
            }
            catch (DirectoryOperationException e)
            {
                ProcessException(e,namingContextType, searchRequestGeneratedFromUserInput.DistinguishedName);
            }
            // The collection stays null only when the preview threw, and ProcessException throws
            // on every path, so this block runs only after a successful preview.
            if (searchResultEntryCollection != null)
            {
                // Entries are summed over all returned pages; zero means the search succeeded but
                // found nothing under the base.
                int countOfRecordsDiscovered = searchResultEntryCollection.Sum(searchResultEntryCollectionPage => searchResultEntryCollectionPage.Count);
                if (countOfRecordsDiscovered == 0)
                {
                    throw new Exception("Supplied BasedDN was not found in the directory:" + searchRequestGeneratedFromUserInput.DistinguishedName);
                }
            }
        }

        private static void ProcessException(Exception e, NamingContextType namingContextType, String namingContextDN)
        {
            if (e.Message.Equals("The object does not exist."))
            {
                var stringBuilder = new StringBuilder();
                // Any type other than Data is reported as the schema naming context.
                if (namingContextType == NamingContextType.Data)
                {
                    stringBuilder.AppendLine("The supplied SearchBaseDN location was not found in the directory:" + namingContextDN);
                }
                else
                {
                    stringBuilder.AppendLine("The supplied schemaNamingContext location was not found in the directory:" + namingContextDN);
                }
                throw new Exception(stringBuilder.ToString());
            }
            else
            {
                throw new DirectoryOperationException(e.Message);
            }
        }
    }
}
