/*
 * Holds the host or domain name and the sign-in mode for an LDAP query, and builds the
 * LdapConnection from them. The first constructor uses the process's own security context; the
 * second stores an account name and password and turns that context off. Subclasses choose which
 * constructor to call.
 */
using System.DirectoryServices.Protocols;
using System.Net;

namespace ActiveDirectoryETL.LDAPQueries
{
    public abstract class LDAPQueryParameters
    {
        internal string HostOrDomainName { get; private set; }
        internal bool UseProcessSecurityContext { get; private set; }
        internal string ConnectionAccountName { get; private set; }
        internal string ConnectionAccountPassword { get; private set; }

        /// <summary>
        /// The account name and password stay null here, and BuildLdapConnection does not read them
        /// in this mode.
        /// </summary>
        protected LDAPQueryParameters(string hostOrDomainName)
        {
            HostOrDomainName = hostOrDomainName;
            UseProcessSecurityContext = true;
        }

        protected LDAPQueryParameters(string hostOrDomainName, string connectionAccountName,
            string connectionAccountPassword)
        {
            HostOrDomainName = hostOrDomainName;
            ConnectionAccountName = connectionAccountName;
            ConnectionAccountPassword = connectionAccountPassword;
            UseProcessSecurityContext = false;
        }

        /// <summary>
        /// A connection to the host, signed in as the account, or as the process when its security
        /// context is used.
        /// </summary>
        internal LdapConnection BuildLdapConnection()
        {
            return UseProcessSecurityContext
                ? new LdapConnection(HostOrDomainName)
                : new LdapConnection(new LdapDirectoryIdentifier(HostOrDomainName), new NetworkCredential(ConnectionAccountName, ConnectionAccountPassword));
        }
    }
}
