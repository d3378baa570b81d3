using System.DirectoryServices.Protocols;
using Microsoft.SqlServer.Dts.Runtime.Wrapper;

namespace LDAPETL.LDAPToSSISTDataTypeMappings
{
    public static class ActiveDirectoryDataMapper
    {
        /// <summary>
        /// Attribute names on the encoded lists take priority over the declared syntax, so an
        /// attribute such as objectGUID always gets its custom decoder whatever syntax the schema
        /// reports.
        /// </summary>
        public static LDAPAttributeMetaMap GetMap(string attributeName, string attributeSyntax)
        {
            // first identify if the attribute is a custom encoded attribute in Active Directory
            return ActiveDirectoryEncodedAttributeMapper.IsAttributeCustomEncoded(attributeName)
                ? ActiveDirectoryEncodedAttributeMapper.ProcessCustomEncodingCases(attributeName)
                : ActiveDirectoryNonEncodedAttributeMapper.ProcessNonEncodedCases(attributeSyntax);
        }
    }
}
