using System.Collections.Generic;
using System.DirectoryServices.ActiveDirectory;
using System.DirectoryServices.Protocols;
using System.Linq;

namespace ActiveDirectoryETL.LDAPQueries.ActiveDirectory.Schema
{
    /// <summary>
    /// Where the forest's schema is read from: the forest name and, unless the process identity is
    /// used, the account and password.
    /// </summary>
    public class ActiveDirectorySchemaQueryParameters : LDAPQueryParameters
    {
        public ActiveDirectorySchemaQueryParameters(string forestName)
            : base(forestName)
        {
        }

        public ActiveDirectorySchemaQueryParameters(string forestName, string connectionAccountName, string connectionAccountPassword)
            : base(forestName, connectionAccountName, connectionAccountPassword)
        {
        }

        public DirectoryContext BuildDirectoryContext()
        {
            return UseProcessSecurityContext
                ? new DirectoryContext(DirectoryContextType.Forest, HostOrDomainName)
                : new DirectoryContext(DirectoryContextType.Forest, HostOrDomainName, ConnectionAccountName, ConnectionAccountPassword);
        }

        /// <summary>
        /// A paged search of the schema naming context for the attributeSchema entries of the named
        /// attributes; reading the naming context reaches the forest.
        /// </summary>
        internal SearchRequest BuildSchemaSearchRequest(IEnumerable<string> attributeNames, int pageSize)
        {
            var schemaNamingContext = ActiveDirectorySchema.GetSchema(BuildDirectoryContext()).Name;
            var filter = "(&(objectClass=attributeSchema)(|" +
                         string.Concat(attributeNames.Select(attributeName => "(lDAPDisplayName=" + attributeName + ")")) + "))";
            var searchRequest = new SearchRequest(schemaNamingContext, filter, SearchScope.OneLevel,
                "lDAPDisplayName", "attributeSyntax", "isSingleValued", "rangeUpper");
            searchRequest.Controls.Add(new PageResultRequestControl(pageSize));
            return searchRequest;
        }
    }
}
