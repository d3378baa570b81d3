namespace LDAPETL.LDAP.Infrastructure
{
    /// <summary>
    /// Tells ConnectivityValidator which setting a missing naming context came from, so its message
    /// names the search base or the schema naming context.
    /// </summary>
    public enum NamingContextType
    {
        Data,
        Schema
    }
}
