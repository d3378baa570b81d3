/*
 * Declares the signature for converters that turn one raw attribute value into a decoded object.
 */
using System.DirectoryServices.Protocols;

namespace DirectoryServicesProtocolsExtensions.LdapConnection.MetaData
{
    public delegate object DecodeLDAPValue(object value);
}
