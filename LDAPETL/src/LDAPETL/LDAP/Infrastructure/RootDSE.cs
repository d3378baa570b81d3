/*
 * Holds a default naming context and a schema naming context as strings that can't be changed
 * after construction, each empty unless supplied.
 */
namespace LDAPETL.LDAP.Infrastructure
{
    public class RootDSE
    {
        public RootDSE(string defaultNamingContext = "", string schemaNamingContext = "")
        {
            DefaultNamingContext = defaultNamingContext;
            SchemaNamingContext = schemaNamingContext;
        }

        public string DefaultNamingContext { get; private set; }
        public string SchemaNamingContext { get; private set; }
    }
}
