using System;
using System.Collections.Generic;
using System.Linq;
using System.DirectoryServices.Protocols;

namespace SsisLdapSource.DirectoryServicesProtocolsExtensions
{
    /// <summary>
    /// Subtree search that adds a paging control and, by Execute, walks every page using the
    /// server's cookie.
    /// </summary>
    public class PagedSearchRequest : SearchRequest
    {
        public PagedSearchRequest(ILdapSearchRequestPropertiesContainer ildapSearchRequestPropertiesContainer)
        {
            // The paging control needs a page size of at least one.
            if (ildapSearchRequestPropertiesContainer.PageSize < 1 )
            {
                throw new ArgumentOutOfRangeException(nameof(ildapSearchRequestPropertiesContainer), "PageResultRequestControl requies a non 0 value for PageSize");
            }

            if (string.IsNullOrEmpty(ildapSearchRequestPropertiesContainer.SearchBaseDN))
            {
                throw new ArgumentNullException(nameof(ildapSearchRequestPropertiesContainer), "Search Base DN must not be null");
            }

            // Requesting owner data only works when the security descriptor attribute is also
            // among the loaded attributes.
            if (ildapSearchRequestPropertiesContainer.IncludeObjectOwnerInfo)
            {
                var includeOwnerInfoInResponse = new SecurityDescriptorFlagControl(SecurityMasks.Owner);
                this.Controls.Add(includeOwnerInfoInResponse);
            }

            if (ildapSearchRequestPropertiesContainer.IsDomainScopeEnforced)
            {
                var enforceDomainScope = new SearchOptionsControl(SearchOption.DomainScope);
                this.Controls.Add(enforceDomainScope);
            }          
            
            var pageResultRequestControl = new PageResultRequestControl(ildapSearchRequestPropertiesContainer.PageSize);
            Controls.Add(pageResultRequestControl);

            DistinguishedName = ildapSearchRequestPropertiesContainer.SearchBaseDN;
            Filter = ildapSearchRequestPropertiesContainer.SearchFilter;
            Scope = SearchScope.Subtree;
            Attributes.AddRange(ildapSearchRequestPropertiesContainer.AttributesToLoad);
        }

        public IEnumerable<SearchResultEntryCollection> Execute(LdapConnection ldapConnection)
        {
            // Without the paging control there would be no cookie to follow and the loop could not
            // end properly.
            if (Controls.OfType<PageResultRequestControl>().Any() == false)
            {
                throw new Exception("Paged Search requests require PageResultRequestControl to be included in the search request object");
            }

            // Each run starts from the first page, whatever cookie an earlier run left behind.
            Controls.OfType<PageResultRequestControl>().Single().Cookie = new byte[0];

            // Each pass sends this same request object, whose cookie was updated on the previous
            // pass.
            while (true)
            {
                var searchResponse = (SearchResponse)ldapConnection.SendRequest(this);

                if (searchResponse == null)
                {
                    yield break;
                }

                // https://msdn.microsoft.com/en-us/library/cc223358.aspx - Response from Active Directory for Paged Request
                var responseControlVal = (PageResultResponseControl)searchResponse.Controls[0];

                // The page is yielded before the cookie check, so the last page, or a single page,
                // is still returned.
                yield return searchResponse.Entries;

                // https://msdn.microsoft.com/en-us/library/cc223360.aspx - No cookie returned by search response:
                // This is also a valid case and would occur when the server was able to return the
                // entire results set in a single page or this is last page of the search.
                if (responseControlVal.Cookie.Length == 0)
                {
                    yield break;
                }

                //https://msdn.microsoft.com/en-us/library/cc223336.aspx - Response From Active Directory contains a cookie that needs to be
                // provided as part of the next request. This can be thought of as a bookmark for the next search. So a search request with
                // the new cookie will return the next block within the result set
                Controls.OfType<PageResultRequestControl>().Single().Cookie = responseControlVal.Cookie;
            }
        }
    }
}
