using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.Linq;
using Xunit;

namespace Tests.Directory
{
    [Collection("Directory")]
    public class PagedSearchTest
    {
        private readonly DirectoryFixture directory;

        public PagedSearchTest(DirectoryFixture directory)
        {
            this.directory = directory;
        }

        /// <summary>A paged search with a page below the user count follows the cookie through every page.</summary>
        [Fact]
        public void PagedSearchReturnsEveryUser()
        {
            using (var connection = new LdapConnection(new LdapDirectoryIdentifier(directory.Host + ":" + directory.Port)))
            {
                var request = new SearchRequest(directory.BaseDN, "(objectClass=user)", SearchScope.Subtree, "sAMAccountName", "objectGUID");
                var page = new PageResultRequestControl(3);
                request.Controls.Add(page);
                var names = new List<string>();
                var pages = 0;
                do
                {
                    var response = (SearchResponse) connection.SendRequest(request);
                    pages++;
                    names.AddRange(response.Entries.Cast<SearchResultEntry>().Select(entry => (string) entry.Attributes["samaccountname"][0]));
                    Assert.IsType<byte[]>(response.Entries[0].Attributes["objectGUID"][0]);
                    page.Cookie = ((PageResultResponseControl) response.Controls[0]).Cookie;
                } while (page.Cookie.Length > 0);

                Assert.Equal(2, pages);
                Assert.Equal(new[] {"alice", "bob", "carol", "dave"}, names.OrderBy(name => name));
            }
        }
    }
}
