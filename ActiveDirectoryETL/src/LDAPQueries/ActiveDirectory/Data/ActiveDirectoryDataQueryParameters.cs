using System.Collections.Generic;
using System.DirectoryServices.Protocols;

namespace ActiveDirectoryETL.LDAPQueries.ActiveDirectory.Data
{
    /// <summary>
    /// What the entries are read with: domain, search base, attributes, filter and page size, and
    /// the account and password unless the process identity is used.
    /// </summary>
    public class ActiveDirectoryDataQueryParameters : LDAPQueryParameters
    {
        internal string BaseDN { get; private set; }
        internal List<string> AttributesToLoad { get; private set; }
        internal string SearchFilter { get; private set; }
        internal int PageSize { get; private set; }

        public ActiveDirectoryDataQueryParameters(string domainName, string baseDN, List<string> attributesToLoad, string searchFilter, int pageSize)
            : base(domainName)
        {
            SetQuery(baseDN, attributesToLoad, searchFilter, pageSize);
        }

        public ActiveDirectoryDataQueryParameters(string connectionAccountName, string connectionAccountPassword, string domainName, string baseDN, List<string> attributesToLoad, string searchFilter, int pageSize)
            : base(domainName, connectionAccountName, connectionAccountPassword)
        {
            SetQuery(baseDN, attributesToLoad, searchFilter, pageSize);
        }

        private void SetQuery(string baseDN, List<string> attributesToLoad, string searchFilter, int pageSize)
        {
            BaseDN = baseDN;
            AttributesToLoad = attributesToLoad;
            SearchFilter = searchFilter;
            PageSize = pageSize;
        }

        /// <summary>
        /// A subtree search under the base DN carrying the paging control LDAPQueryInvoker follows.
        /// </summary>
        internal SearchRequest BuildSearchRequest()
        {
            var searchRequest = new SearchRequest(BaseDN, SearchFilter, SearchScope.Subtree, AttributesToLoad.ToArray());
            searchRequest.Controls.Add(new PageResultRequestControl(PageSize));
            return searchRequest;
        }
    }
}
