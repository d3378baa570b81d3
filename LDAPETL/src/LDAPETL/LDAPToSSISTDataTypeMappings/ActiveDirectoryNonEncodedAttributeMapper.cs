using System;

namespace LDAPETL.LDAPToSSISTDataTypeMappings
{
    /// <summary>
    /// LDAPDisplayName links: http://msdn.microsoft.com/en-us/library/cc228434.aspx
    /// aka "Server Operators", http://msdn.microsoft.com/en-us/library/cc234861.aspx
    /// Attribute Syntax(LDAP Display Name attribute): http://msdn.microsoft.com/en-us/library/cc228364.aspx
    /// OM Syntax (Element in the oMSyntax attribute)(Double) http://msdn.microsoft.com/en-us/library/cc228364.aspx
    /// The att-syntax-value and om-syntax-value pairs in the following table define the syntax of an attribute. 
    /// http://msdn.microsoft.com/en-us/library/cc228557.aspx#gt_XSD_Simple_Data_Types
    /// 
    /// Attribute Syntax	Description	LDAP OID	OM Syntax
    ///
    /// 2.5.5.1	DN, DN Selection Objects http://msdn.microsoft.com/en-us/library/cc228453.aspx
    /// 2.5.5.2	OID	1.3.6.1.4.1.1466.115.121.1.38	6
    /// 2.5.5.3	Attribute Case String	1.3.6.1.4.1.1466.115.121.1.15	27
    /// 2.5.5.4	IA5, IA5 String Selection Objects	1.3.6.1.4.1.1466.115.121.1.26	22
    /// 2.5.5.5	IA5, Printable String Selection Objects http://msdn.microsoft.com/en-us/library/cc228467.aspx	1.3.6.1.4.1.1466.115.121.1.44	19
    /// 2.5.5.6	IA5, Numeric String Selection Objects http://msdn.microsoft.com/en-us/library/cc228466.aspx	1.3.6.1.4.1.1466.115.121.1.36	18
    /// 2.5.5.7	DN	Deprecated
    /// 2.5.5.8	Boolean	1.3.6.1.4.1.1466.115.121.1.7	1
    /// 2.5.5.9	Integer, Enumeration http://msdn.microsoft.com/en-us/library/dd358559.aspx 	1.3.6.1.4.1.1466.115.121.1.27	2
    /// 2.5.5.10	Octet String	1.3.6.1.4.1.1466.115.121.1.40   => in .NET => Byte[]	4
    /// 2.5.5.11	Generalized Time, UTC-Time Selection Objects http://msdn.microsoft.com/en-us/library/cc228477.aspx	1.3.6.1.4.1.1466.115.121.1.24	23/24
    /// 2.5.5.12	Unicode String	1.3.6.1.4.1.1466.115.121.1.15	64
    /// 2.5.5.13	Presentation Address	Deprecated
    /// 2.5.5.14	DN, Binary	Deprecated
    /// 2.5.5.15	NT Security Descriptor	1.2.840.113556.1.4.907	66
    /// 2.5.5.16	Large Integer	1.2.840.113556.1.4.906	65
    /// 2.5.5.17	SID	1.3.6.1.4.1.1466.115.121.1.40	4
    /// </summary>
    public static class ActiveDirectoryNonEncodedAttributeMapper
    {
        /// <summary>
        /// Maps an attributeSyntax value from the schema to the .NET type, pipeline data type,
        /// optional decoder and the flag passed last to the map.
        /// </summary>
        public static LDAPAttributeMetaMap ProcessNonEncodedCases(string attributeSyntax)
        {
            // Any syntax not listed here, including the ones marked deprecated in the table above,
            // throws rather than falling back to a string column.
            switch (attributeSyntax)
            {
                case "2.5.5.1":
                case "2.5.5.2":
                case "2.5.5.3":
                case "2.5.5.4":
                case "2.5.5.5":
                case "2.5.5.6":
                // Distinguished names, OIDs and all string syntaxes are delivered as Unicode
                // string columns.
                case "2.5.5.12":
                    return new LDAPAttributeMetaMap(Type.GetType("System.String"), Microsoft.SqlServer.Dts.Runtime.Wrapper.DataType.DT_WSTR, null, true);
                case "2.5.5.8":
                    return new LDAPAttributeMetaMap(Type.GetType("System.Boolean"), Microsoft.SqlServer.Dts.Runtime.Wrapper.DataType.DT_BOOL, null, false);
                case "2.5.5.9":
                    // Integer syntax is read as a 32-bit value; large integers get their own
                    // 64-bit case below.
                    return new LDAPAttributeMetaMap(Type.GetType("System.Int32"), Microsoft.SqlServer.Dts.Runtime.Wrapper.DataType.DT_I4, null, false);
                case "2.5.5.16":
                    return new LDAPAttributeMetaMap(Type.GetType("System.Int64"), Microsoft.SqlServer.Dts.Runtime.Wrapper.DataType.DT_I8, null, false);
                case "2.5.5.10":
                case "2.5.5.17":
                    // Octet strings and SIDs share the same raw byte representation, so both
                    // become byte columns.
                    return new LDAPAttributeMetaMap(Type.GetType("System.Byte[]"), Microsoft.SqlServer.Dts.Runtime.Wrapper.DataType.DT_BYTES, null, true);
                case "2.5.5.11":
                    // Only time values carry a decoder, because the directory returns them as
                    // generalized-time text that must be parsed into a DateTime.
                    return new LDAPAttributeMetaMap(Type.GetType("System.DateTime"), Microsoft.SqlServer.Dts.Runtime.Wrapper.DataType.DT_DBTIMESTAMP, ActiveDirectoryValueDecoder.DecodeUTCGeneralizedTime, false);
                case "2.5.5.15":
                    // Security descriptors go to an image column rather than a byte column, unlike
                    // other binary syntaxes.
                    return new LDAPAttributeMetaMap(Type.GetType("System.Byte[]"), Microsoft.SqlServer.Dts.Runtime.Wrapper.DataType.DT_IMAGE, null, true);
                default:
                    {
                        throw new Exception("Unexpcted Active Directory Schema Syntax detected:" + attributeSyntax);
                    }
            }
        }
    }
}
