using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.Linq;

namespace LDAPETL.LDAP.Data
{
    /// <summary>
    /// Both methods expect the request to carry exactly one PageResultRequestControl, and Single
    /// throws if it carries none or more than one.
    /// </summary>
    public static class LDAPQueryInvoker
    {
        // returns the entries of each page, in order
        public static IEnumerable<SearchResultEntryCollection> PagedSearch(LdapConnection ldapConnection, SearchRequest searchRequest)
        {
            // Lazily sends one request per enumeration step, so the connection must stay open
            // until the caller finishes enumerating. Each run starts from the first page, whatever
            // cookie an earlier run left behind.
            searchRequest.Controls.OfType<PageResultRequestControl>().Single().Cookie = new byte[0];
            while (true)
            {
                var response = (SearchResponse)ldapConnection.SendRequest(searchRequest);
                // Assumes the paging response control is the first control returned; another
                // control in that position makes the cast throw.
                var pageResponse = (PageResultResponseControl)response.Controls[0];

                yield return response.Entries;

                // An empty cookie means the server has no more pages; the last page is still
                // yielded before stopping.
                if (pageResponse.Cookie.Length == 0)
                {
                    break;
                }

                // update the cookie and restart the query
                searchRequest.Controls.OfType<PageResultRequestControl>().Single().Cookie = pageResponse.Cookie;
            }
        }

        /// <summary>
        /// Stops once at least the requested count is reached, so the result can overrun by up to
        /// one page; it also changes the shared request's page size and cookie.
        /// </summary>
        public static List<SearchResultEntryCollection> PreviewSearch(LdapConnection ldapConnection, SearchRequest searchRequest, int numberOfRecordsToReturn)
        {
            var recordsFound = 0;
            var records = new List<SearchResultEntryCollection>();

            // if the page size is bigger than the number of records to return, use it instead
            if (numberOfRecordsToReturn < searchRequest.Controls.OfType<PageResultRequestControl>().Single().PageSize)
            {
                searchRequest.Controls.OfType<PageResultRequestControl>().Single().PageSize = numberOfRecordsToReturn;
            }

            searchRequest.Controls.OfType<PageResultRequestControl>().Single().Cookie = new byte[0];
            while (recordsFound < numberOfRecordsToReturn)
            {
                var response = (SearchResponse)ldapConnection.SendRequest(searchRequest);
                var pageResponse = (PageResultResponseControl)response.Controls[0];

                records.Add(response.Entries);

                if (pageResponse.Cookie.Length == 0)
                {
                    break;
                }

                // Counted after the cookie check, so a single final page never adds to the count,
                // although the loop exits there anyway.
                recordsFound += response.Entries.Count;

                // update the cookie and restart the query
                searchRequest.Controls.OfType<PageResultRequestControl>().Single().Cookie = pageResponse.Cookie;
            }

            return records;
        }
    }
}
