/*
 * Describes the settings an LDAP connection is opened with: host or domain, port, account
 * credentials, whether to use the process's own security context, SSL, and the authentication
 * type.
 */
using System.DirectoryServices.Protocols;

namespace SsisLdapSource.DirectoryServicesProtocolsExtensions
{
    public interface ILdapConnectionPropertiesContainer
    {
        string HostOrDomainName { get; set; }

        int LdapHostPortNumber { get; set; }

        string ConnectionAccountName { get; set; }

        string ConnectionAccountPassword { get; set; }

        bool UseProcessSecurityContextFlag { get; set; }
        
        bool UseSSLFlag { get; }
        
        AuthType AuthType { get; set; }
    }
}
