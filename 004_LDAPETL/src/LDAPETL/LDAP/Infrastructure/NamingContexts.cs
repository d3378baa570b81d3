using System.DirectoryServices.Protocols;

namespace LDAPETL.LDAP.Infrastructure
{
    //http://msdn.microsoft.com/en-us/library/ms677622.aspx
    public static class NamingContexts
    {
        /// <summary>
        /// A null DN with base scope reads the RootDSE, which exposes the naming contexts.
        /// </summary>
        private static readonly SearchRequest RootDSESearchRequest = new SearchRequest
                                                                        (null,
                                                                         "(objectClass=*)",
                                                                         SearchScope.Base,
                                                                         new[] { "defaultNamingContext", "schemaNamingContext" });
        
        private static readonly SearchOptionsControl SearchOptionsControlDomainScope = new SearchOptionsControl(SearchOption.DomainScope);

        public static RootDSE GetRootDSE(LdapConnection ldapConnection)
        {
            // Adds the control on each call to a shared static request, so its control list grows
            // with every call.
            RootDSESearchRequest.Controls.Add(SearchOptionsControlDomainScope);
            var searchResponse = (SearchResponse)ldapConnection.SendRequest(RootDSESearchRequest);
            // Assumes the response has at least one entry carrying both attributes; a missing one
            // throws here.
            return searchResponse != null ? new RootDSE(searchResponse.Entries[0].Attributes["defaultNamingContext"][0].ToString(), searchResponse.Entries[0].Attributes["schemaNamingContext"][0].ToString()) : new RootDSE("","");
        }
    }
}
