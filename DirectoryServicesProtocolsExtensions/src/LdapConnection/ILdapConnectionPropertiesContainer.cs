using System.DirectoryServices.Protocols;

namespace DirectoryServicesProtocolsExtensions.LdapConnection
{
    /// <summary>
    /// Classes wishing to use the LDAP Connection Factory must implement this interface
    /// </summary>
    public interface ILdapConnectionPropertiesContainer
    {
        /// <summary>
        /// Gets or sets the host or domain name.
        /// </summary>
        string HostOrDomainName { get; set; }

        /// <summary>
        /// Gets or sets the LDAP port.
        /// </summary>
        int LdapHostPortNumber { get; set; }

        /// <summary>
        /// Gets or sets the name of the connection account to authenticate with the LDAP directory.
        /// </summary>
        string ConnectionAccountName { get; set; }

        /// <summary>
        /// Gets or sets the password for connection account to authenticate with the LDAP directory.
        /// </summary>
        string ConnectionAccountPassword { get; set; }

        /// <summary>
        /// Gets or sets a flag indicating if the LDAP connection should use the process credentials to authenticate with the LDAP directory.
        /// </summary>
        /// <value><c>true</c> if [use process token flag]; otherwise, <c>false</c>.</value>
        bool UseProcessSecurityContextFlag { get; set; }

        /// <summary>
        /// Gets a flag indicating if the LDAP connection should be secured via SSL.
        /// </summary>
        bool UseSSLFlag { get; }

        /// <summary>
        /// Gets or sets the type of the authentication model. This is defined by the System.DirectoryServices.Protocols.AuthType
        /// </summary>
        AuthType AuthType { get; set; }
    }
}
