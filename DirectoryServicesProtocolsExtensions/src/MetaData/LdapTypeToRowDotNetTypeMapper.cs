/*
 * Maps an LDAP attribute-syntax OID string to the raw .NET type its values are read as: eleven
 * listed syntaxes give string, one gives bool, two give byte[], and any other value throws. The
 * string list is checked first, then the switch.
 */
using System;
using System.Collections.Generic;

namespace DirectoryServicesProtocolsExtensions.MetaData
{
    public static class LdapTypeToRowDotNetTypeMapper
    {
        /// <summary>
        /// Contains makes an exact, case-sensitive string match, so an OID with extra spaces or
        /// other text misses the list and falls through to the switch.
        /// </summary>
        private static readonly List<string> XsdStringEncodedLdapAttributeSyntax = new List<string>
                                                                                       {
                                                                                           "1.3.6.1.4.1.1466.115.121.1.12",
                                                                                           "1.3.6.1.4.1.1466.115.121.1.15",
                                                                                           "1.3.6.1.4.1.1466.115.121.1.38",
                                                                                           "1.2.840.113556.1.4.1362",
                                                                                           "1.2.840.113556.1.4.905",
                                                                                           "1.3.6.1.4.1.1466.115.121.1.26",
                                                                                           "1.3.6.1.4.1.1466.115.121.1.36",
                                                                                           "1.3.6.1.4.1.1466.115.121.1.24",
                                                                                           "1.3.6.1.4.1.1466.115.121.1.53",
                                                                                           "1.3.6.1.4.1.1466.115.121.1.27",
                                                                                           "1.2.840.113556.1.4.906"
                                                                                       };

        public static Type GetRawDotNetType(string attributeSyntax)
        {
            if (XsdStringEncodedLdapAttributeSyntax.Contains(attributeSyntax))
            {
                return Type.GetType("System.String");
            }

            // A null syntax is not in the list and matches no case here, so it reaches the default
            // branch and throws.
            switch (attributeSyntax)
            {
                case "1.3.6.1.4.1.1466.115.121.1.7":
                    return Type.GetType("System.Boolean");

                case "1.3.6.1.4.1.1466.115.121.1.40": // Octet String
                case "1.2.840.113556.1.4.907": // Attribute Security Descriptor
                    return Type.GetType("System.Byte[]");

                // Unknown syntaxes raise a plain Exception and never return null, so callers
                // either get a type or stop; supporting a new syntax means adding it to the list
                // or a case here.
                default:
                    throw new Exception("Unexpcted Active Directory Schema Syntax detected:" + attributeSyntax);
            }
        }
    }
}
