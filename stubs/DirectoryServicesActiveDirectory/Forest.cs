// Stand-in for System.DirectoryServices.ActiveDirectory's Forest (Windows-only): opening one
// checks that the context's server answers (bind and RootDSE read through the
// System.DirectoryServices.Protocols stand-in).
using System.DirectoryServices.Protocols;

namespace System.DirectoryServices.ActiveDirectory
{
    public class Forest
    {
        private Forest()
        {
        }

        /// <summary>The forest once the context's server has answered a RootDSE read.</summary>
        public static Forest GetForest(DirectoryContext context)
        {
            try
            {
                using (var connection = context.Connect())
                    connection.SendRequest(new SearchRequest("", "(objectClass=*)", SearchScope.Base, "defaultNamingContext"));
            }
            catch (DirectoryException e)
            {
                throw new ActiveDirectoryObjectNotFoundException("The specified forest does not exist or cannot be contacted. " + e.Message);
            }
            return new Forest();
        }
    }
}
