using System;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.Linq;

namespace DirectoryServicesProtocolsExtensions.SearchRequest
{
    public class PagedSearchRequest : System.DirectoryServices.Protocols.SearchRequest
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PagedSearchRequest" /> class.
        /// </summary>
        /// <param name="ildapSearchRequestPropertiesContainer">The ILDAPSearchRequestPropertiesContainer object containing the properties needed to operate this abstraction</param>
        public PagedSearchRequest(ILdapSearchRequestPropertiesContainer ildapSearchRequestPropertiesContainer)
        {
            // A page size of zero or less is rejected here because the paging control sent below
            // needs a positive size.
            if (ildapSearchRequestPropertiesContainer.PageSize < 1)
                throw new ArgumentOutOfRangeException("ildapSearchRequestPropertiesContainer",
                    "PageResultRequestControl requies a non 0 value for PageSize");

            if (string.IsNullOrEmpty(ildapSearchRequestPropertiesContainer.SearchBaseDN))
                throw new ArgumentNullException("ildapSearchRequestPropertiesContainer",
                    "Search Base DN must not be null");

            //If the search needs owner information, we have to pass special flags to the LDAP provider so it knows to include it with the search results
            if (ildapSearchRequestPropertiesContainer.IncludeObjectOwnerInfo)
            {
                var flagControl = new SecurityDescriptorFlagControl(SecurityMasks.Owner);
                Controls.Add(flagControl);
            }

            if (ildapSearchRequestPropertiesContainer.IsDomainScopeEnforced)
            {
                var searchOptionsControl = new SearchOptionsControl(SearchOption.DomainScope);
                Controls.Add(searchOptionsControl);
            }

            // Always Add Paging Control, unpaged calls will not be supported by this class
            var pageControl = new PageResultRequestControl(ildapSearchRequestPropertiesContainer.PageSize);

            Controls.Add(pageControl);


            // The base DN, filter and attributes are taken from the container once, so later
            // changes to the container do not reach this request.
            DistinguishedName = ildapSearchRequestPropertiesContainer.SearchBaseDN;
            Filter = ildapSearchRequestPropertiesContainer.SearchFilter;
            // Scope is always subtree; callers cannot narrow it through this class.
            Scope = SearchScope.Subtree;

            Attributes.AddRange(ildapSearchRequestPropertiesContainer.AttributesToLoad);
        }

        /// <summary>
        /// Executes the specified LDAP connection.
        /// </summary>
        /// <param name="ldapConnection">The LDAP connection.</param>
        public IEnumerable<SearchResultEntryCollection> Execute(System.DirectoryServices.Protocols.LdapConnection ldapConnection)
        {
            // Execute relies on the cookie exchange, so a request whose paging control was removed
            // after construction is refused.
            if (!Controls.OfType<PageResultRequestControl>().Any())
                throw new Exception(
                    "Paged Search requests require PageResultRequestControl to be included in the search request object");

            // Each run starts from the first page, whatever cookie an earlier run left behind.
            Controls.OfType<PageResultRequestControl>().Single().Cookie = new byte[0];
            do
            {
                // The same request object is resent for each page; only the cookie on its paging
                // control changes between calls.
                var response = (SearchResponse) ldapConnection.SendRequest(this);
                if (response == null) break;
                // This cast assumes the first response control is the paging response; a server
                // that returns another control first would make it throw.
                var responseControl = (PageResultResponseControl) response.Controls[0];

                {
                    // Each page is yielded as it arrives, so nothing is sent to the server until
                    // the caller starts enumerating.
                    yield return response.Entries;
                }

                // An empty cookie marks the last page; without this check the loop would keep
                // resending forever.
                if (responseControl.Cookie.Length == 0) break;
                Controls.OfType<PageResultRequestControl>().Single().Cookie = responseControl.Cookie;
            } while (true);
        }
    }
}
