using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.Linq;
using LDAPETL.LDAP.Data;

namespace ActiveDirectoryETL.LDAPQueries.ActiveDirectory.Data
{
    /// <summary>
    /// Runs the data query through LDAPQueryInvoker on a connection of its own, returning the
    /// entries page by page.
    /// </summary>
    public static class ActiveDirectoryDataQuery
    {
        /// <summary>
        /// Every page.
        /// </summary>
        public static List<SearchResultEntryCollection> PagedSearch(ActiveDirectoryDataQueryParameters queryParameters)
        {
            using (var ldapConnection = queryParameters.BuildLdapConnection())
            {
                return LDAPQueryInvoker.PagedSearch(ldapConnection, queryParameters.BuildSearchRequest()).ToList();
            }
        }

        /// <summary>
        /// Pages until at least numberOfRecordsToReturn entries were read.
        /// </summary>
        public static List<SearchResultEntryCollection> PreviewSearch(ActiveDirectoryDataQueryParameters queryParameters, int numberOfRecordsToReturn)
        {
            using (var ldapConnection = queryParameters.BuildLdapConnection())
            {
                return LDAPQueryInvoker.PreviewSearch(ldapConnection, queryParameters.BuildSearchRequest(), numberOfRecordsToReturn);
            }
        }
    }
}
