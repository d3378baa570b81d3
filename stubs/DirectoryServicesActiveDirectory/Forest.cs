// Stand-in for System.DirectoryServices.ActiveDirectory's Forest and Domain (Windows-only): opening
// one checks that the context's server answers (bind and RootDSE read through the
// System.DirectoryServices.Protocols stand-in).
using System.DirectoryServices.Protocols;

namespace System.DirectoryServices.ActiveDirectory
{
    public class Forest
    {
        private Forest(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public static Forest GetForest(DirectoryContext context)
        {
            return new Forest(Contact(context, "forest", typeof(Forest)));
        }

        /// <summary>The context's name once its server has answered a RootDSE read.</summary>
        internal static string Contact(DirectoryContext context, string kind, Type type)
        {
            if (context == null) throw new ArgumentNullException("context");
            try
            {
                using (var connection = context.Connect())
                    connection.SendRequest(new SearchRequest("", "(objectClass=*)", SearchScope.Base, "defaultNamingContext"));
            }
            catch (DirectoryException e)
            {
                throw new ActiveDirectoryObjectNotFoundException("The specified " + kind + " does not exist or cannot be contacted. " + e.Message, type, context.Name);
            }
            return context.Name;
        }
    }

    public class Domain
    {
        private Domain(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public static Domain GetDomain(DirectoryContext context)
        {
            return new Domain(Forest.Contact(context, "domain", typeof(Domain)));
        }
    }
}
