/*
 * Describes how one LDAP attribute maps to a .NET type and an SSIS data type, with an optional
 * decoder for its raw values. The types are fixed at construction, while the name, syntax,
 * multi-value flag and length are set afterwards by whoever builds the map.
 */
using System;
using DirectoryServicesProtocolsExtensions.LdapConnection.MetaData;
using Microsoft.SqlServer.Dts.Runtime.Wrapper;

namespace LDAPETL.LDAPToSSISTDataTypeMappings
{
    public class LDAPAttributeMetaMap
    {
        public LDAPAttributeMetaMap(Type dotNetTypeEquivalent, DataType ssisDataType,
            DecodeLDAPValue decodeLDAPValueFunction = null, bool isLengthVariable = false)
        {
            DotNetTypeEquivalent = dotNetTypeEquivalent;
            SSISTypeEquivalent = ssisDataType;
            DecodeLDAPValueFunction = decodeLDAPValueFunction;
            IsLengthVariable = isLengthVariable;
        }

        public DataType SSISTypeEquivalent { get;  private set; }
        public Type DotNetTypeEquivalent { get;  private set; }
        /// <summary>
        /// The display name is also used as the DataTable column name when rows are packaged, so it
        /// must be set before the map is used.
        /// </summary>
        public string LDAPDisplayName { get; set; }
        public string LDAPSyntax { get; set; }
        public bool IsMultiValue { get; set; }
        public bool IsLengthVariable { get; set; }
        public int MaxLength { get; set; }
        public DecodeLDAPValue DecodeLDAPValueFunction { get; set; }
    }
}
