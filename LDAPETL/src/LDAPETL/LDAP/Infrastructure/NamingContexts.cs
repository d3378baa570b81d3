using System.DirectoryServices.Protocols;

namespace LDAPETL.LDAP.Infrastructure
{
    //http://msdn.microsoft.com/en-us/library/ms677622.aspx
    public static class NamingContexts
    {
        /// <summary>
        /// A null DN with base scope reads the RootDSE, which exposes the naming contexts. A new
        /// request is built on each read.
        /// </summary>
        private static SearchRequest RootDSESearchRequest => new SearchRequest
                                                                        (null,
                                                                         "(objectClass=*)",
                                                                         SearchScope.Base,
                                                                         new[] { "defaultNamingContext", "schemaNamingContext" });
        
        private static readonly SearchOptionsControl SearchOptionsControlDomainScope = new SearchOptionsControl(SearchOption.DomainScope);

        public static RootDSE GetRootDSE(LdapConnection ldapConnection)
        {
            // Each call adds the control to a request of its own.
            var rootDSESearchRequest = RootDSESearchRequest;
            rootDSESearchRequest.Controls.Add(SearchOptionsControlDomainScope);
            var searchResponse = (SearchResponse)ldapConnection.SendRequest(rootDSESearchRequest);
            // Assumes the response has at least one entry carrying both attributes; a missing one
            // throws here.
            return searchResponse != null ? new RootDSE(searchResponse.Entries[0].Attributes["defaultNamingContext"][0].ToString(), searchResponse.Entries[0].Attributes["schemaNamingContext"][0].ToString()) : new RootDSE("","");
        }
    }
}
