// Stand-in for System.DirectoryServices.ActiveDirectory (Windows-only): the schema members this
// project's code calls. They read the attributeSchema objects of the schema naming context that
// the server's RootDSE names, through the System.DirectoryServices.Protocols stand-in.
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.Linq;
using System.Net;

namespace System.DirectoryServices.ActiveDirectory
{
    public enum DirectoryContextType { Forest = 1 }

    public enum ActiveDirectorySyntax
    {
        CaseExactString, CaseIgnoreString, NumericString, DirectoryString, OctetString, SecurityDescriptor, Int, Int64,
        Bool, Oid, GeneralizedTime, UtcTime, DN, DNWithBinary, DNWithString, Enumeration, IA5String, PrintableString,
        Sid, AccessPointDN, ORName, PresentationAddress, ReplicaLink
    }

    /// <summary>Names the server ("host:port") and the account to use; no account means an anonymous connection.</summary>
    public class DirectoryContext
    {
        /// <summary>
        /// Without an account this stub binds anonymously, while the real class uses the
        /// credentials of the current security context.
        /// </summary>
        public DirectoryContext(DirectoryContextType contextType, string name) : this(contextType, name, null, null)
        {
        }

        /// <summary>
        /// contextType is ignored and Name is taken as a server address. The real class keeps it in
        /// ContextType and, for a forest context, locates a domain controller of the named forest.
        /// </summary>
        public DirectoryContext(DirectoryContextType contextType, string name, string username, string password)
        {
            Name = name;
            UserName = username;
            Password = password;
        }

        public string Name { get; }

        public string UserName { get; }

        internal string Password { get; }

        internal LdapConnection Connect()
        {
            var credential = string.IsNullOrEmpty(UserName) ? null : new NetworkCredential(UserName, Password);
            var connection = new LdapConnection(new LdapDirectoryIdentifier(Name), credential, credential == null ? AuthType.Anonymous : AuthType.Basic);
            connection.Bind();
            return connection;
        }

        /// <summary>Every entry of a paged subtree search.</summary>
        internal List<SearchResultEntry> Search(string baseDN, string filter, params string[] attributes)
        {
            using (var connection = Connect())
            {
                var request = new SearchRequest(baseDN ?? SchemaNamingContext(connection), filter, SearchScope.Subtree, attributes);
                var page = new PageResultRequestControl(500);
                request.Controls.Add(page);
                var entries = new List<SearchResultEntry>();
                while (true)
                {
                    var response = (SearchResponse) connection.SendRequest(request);
                    entries.AddRange(response.Entries.Cast<SearchResultEntry>());
                    var cookie = response.Controls.OfType<PageResultResponseControl>().Select(control => control.Cookie).FirstOrDefault();
                    if (cookie == null || cookie.Length == 0) return entries;
                    page.Cookie = cookie;
                }
            }
        }

        internal static string SchemaNamingContext(LdapConnection connection)
        {
            var rootDse = (SearchResponse) connection.SendRequest(new SearchRequest("", "(objectClass=*)", SearchScope.Base, "schemaNamingContext"));
            return (string) rootDse.Entries[0].Attributes["schemaNamingContext"][0];
        }
    }

    public class ActiveDirectorySchema : IDisposable
    {
        private readonly DirectoryContext context;

        private ActiveDirectorySchema(DirectoryContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// Only stores the context, so nothing is contacted until a member is read, and errors
        /// surface there. The real GetSchema binds at once and throws
        /// ActiveDirectoryObjectNotFoundException when the forest cannot be reached.
        /// </summary>
        public static ActiveDirectorySchema GetSchema(DirectoryContext context)
        {
            return new ActiveDirectorySchema(context);
        }

        public ReadOnlyActiveDirectorySchemaPropertyCollection FindAllProperties()
        {
            return new ReadOnlyActiveDirectorySchemaPropertyCollection(
                ActiveDirectorySchemaProperty.Find(context, "(objectClass=attributeSchema)"));
        }

        /// <summary>Holds no binding of its own: each look-up connects and disconnects.</summary>
        public void Dispose()
        {
        }

        /// <summary>The schema naming context's DN, as the server's RootDSE names it.</summary>
        public string Name
        {
            get
            {
                using (var connection = context.Connect())
                    return DirectoryContext.SchemaNamingContext(connection);
            }
        }
    }

    public class ActiveDirectorySchemaProperty
    {
        private static readonly string[] SchemaAttributes = {"lDAPDisplayName", "attributeSyntax", "oMSyntax", "isSingleValued", "rangeUpper"};

        private ActiveDirectorySchemaProperty(SearchResultEntry entry)
        {
            Name = Value(entry, "lDAPDisplayName");
            IsSingleValued = string.Equals(Value(entry, "isSingleValued"), "TRUE", StringComparison.OrdinalIgnoreCase);
            RangeUpper = Number(entry, "rangeUpper");
            Syntax = ToSyntax(Value(entry, "attributeSyntax"), Number(entry, "oMSyntax") ?? 0);
        }

        public string Name { get; }

        public ActiveDirectorySyntax Syntax { get; }

        public bool IsSingleValued { get; }

        public int? RangeUpper { get; }

        /// <summary>The property whose lDAPDisplayName is <paramref name="ldapDisplayName"/>; ActiveDirectoryObjectNotFoundException when the schema lacks it.</summary>
        public static ActiveDirectorySchemaProperty FindByName(DirectoryContext context, string ldapDisplayName)
        {
            var escaped = ldapDisplayName.Replace("\\", "\\5c").Replace("*", "\\2a").Replace("(", "\\28").Replace(")", "\\29");
            var found = Find(context, "(&(objectClass=attributeSchema)(lDAPDisplayName=" + escaped + "))").FirstOrDefault();
            if (found == null)
                throw new ActiveDirectoryObjectNotFoundException("The specified attribute \"" + ldapDisplayName + "\" could not be found in the schema.");
            return found;
        }

        internal static List<ActiveDirectorySchemaProperty> Find(DirectoryContext context, string filter)
        {
            return context.Search(null, filter, SchemaAttributes).Select(entry => new ActiveDirectorySchemaProperty(entry)).ToList();
        }

        /// <summary>(attributeSyntax, oMSyntax) as Active Directory defines the syntaxes.</summary>
        private static ActiveDirectorySyntax ToSyntax(string attributeSyntax, int oMSyntax)
        {
            switch (attributeSyntax)
            {
                case "2.5.5.1": return ActiveDirectorySyntax.DN;
                case "2.5.5.2": return ActiveDirectorySyntax.Oid;
                case "2.5.5.3": return ActiveDirectorySyntax.CaseExactString;
                case "2.5.5.4": return ActiveDirectorySyntax.CaseIgnoreString;
                case "2.5.5.5": return oMSyntax == 22 ? ActiveDirectorySyntax.IA5String : ActiveDirectorySyntax.PrintableString;
                case "2.5.5.6": return ActiveDirectorySyntax.NumericString;
                case "2.5.5.7": return ActiveDirectorySyntax.DNWithBinary;
                case "2.5.5.8": return ActiveDirectorySyntax.Bool;
                case "2.5.5.9": return oMSyntax == 10 ? ActiveDirectorySyntax.Enumeration : ActiveDirectorySyntax.Int;
                case "2.5.5.10": return oMSyntax == 127 ? ActiveDirectorySyntax.ReplicaLink : ActiveDirectorySyntax.OctetString;
                case "2.5.5.11": return oMSyntax == 23 ? ActiveDirectorySyntax.UtcTime : ActiveDirectorySyntax.GeneralizedTime;
                case "2.5.5.12": return ActiveDirectorySyntax.DirectoryString;
                case "2.5.5.13": return ActiveDirectorySyntax.PresentationAddress;
                case "2.5.5.14": return ActiveDirectorySyntax.DNWithString;
                case "2.5.5.15": return ActiveDirectorySyntax.SecurityDescriptor;
                case "2.5.5.16": return ActiveDirectorySyntax.Int64;
                case "2.5.5.17": return ActiveDirectorySyntax.Sid;
                default: throw new ActiveDirectoryOperationException("Unknown attribute syntax " + attributeSyntax + "/" + oMSyntax + ".");
            }
        }

        private static string Value(SearchResultEntry entry, string name)
        {
            return entry.Attributes.Contains(name) ? (string) entry.Attributes[name].GetValues(typeof(string))[0] : null;
        }

        private static int? Number(SearchResultEntry entry, string name)
        {
            var value = Value(entry, name);
            return value == null ? (int?) null : int.Parse(value);
        }
    }

    public class ReadOnlyActiveDirectorySchemaPropertyCollection : ReadOnlyCollectionBase
    {
        internal ReadOnlyActiveDirectorySchemaPropertyCollection(IEnumerable<ActiveDirectorySchemaProperty> properties)
        {
            InnerList.AddRange(properties.ToList());
        }
    }

    public class ActiveDirectoryOperationException : Exception
    {
        public ActiveDirectoryOperationException(string message) : base(message)
        {
        }
    }

    public class ActiveDirectoryObjectNotFoundException : Exception
    {
        public ActiveDirectoryObjectNotFoundException(string message) : base(message)
        {
        }
    }
}
