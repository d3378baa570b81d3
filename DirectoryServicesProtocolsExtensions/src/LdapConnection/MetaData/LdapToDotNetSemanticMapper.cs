/*
 * Maps an LDAP attribute, identified by its name and its syntax identifier, to the .NET type its
 * values stand for and to the decoder that produces such values. Both public lookups try the
 * attribute name first and fall back to the syntax, throwing when neither matches, so a name entry
 * overrides any syntax entry. The static lists below are the only source of these mappings and are
 * shared by the type lookup, the decoder lookup and the yes/no check. Name matching ignores case,
 * while syntax matching is exact.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.DirectoryServices.Protocols;
using System.Security;
using System.Windows;
using System.Security.Principal;
using System.Data.Common;
using System.Data.SqlClient;
using DirectoryServicesProtocolsExtensions.MetaData;

namespace DirectoryServicesProtocolsExtensions.LdapConnection.MetaData
{
    public static class LdapToDotNetSemanticMapper
    {
        /// <summary>
        /// Names whose values go to DecodeInt64EncodedTimeValue and are reported as DateTime.
        /// </summary>
        static readonly List<string> Int64DateTimeEncodedAttributes = new List<string>() { "lastLogonTimestamp", "lastLogon", "pwdLastSet", "accountExpires" };
        static readonly List<string> GUIDEncodedBinaryAttributes = new List<string>() { "objectGUID" };
        static readonly List<string> SIDEncodedBinaryAttributes = new List<string>() { "objectSID" };

        /// <summary>
        /// Syntax lists are searched with the default List.Contains, so matching is ordinal and
        /// case-sensitive, unlike the name lists.
        /// </summary>
        static readonly List<string> GeneralizedTimeSyntaxes = new List<string>() { "1.3.6.1.4.1.1466.115.121.1.24" };
        static readonly List<string> UTCGeneralizedTimeSyntaxes = new List<string>() { "1.3.6.1.4.1.1466.115.121.1.53" };

        /// <summary>
        /// Tests the same five lists that the two public lookups below search, so callers can check
        /// first instead of catching their exception. Null inputs match no entry and give false.
        /// </summary>
        public static bool DoesAttributeValueHasDifferentSemanticMeaning(string attributeName, string rfc2252Syntax)
        {
            if (UTCGeneralizedTimeSyntaxes.Contains(rfc2252Syntax) ||
                GeneralizedTimeSyntaxes.Contains(rfc2252Syntax) ||
                Int64DateTimeEncodedAttributes.Contains(attributeName, StringComparer.OrdinalIgnoreCase) ||
                GUIDEncodedBinaryAttributes.Contains(attributeName, StringComparer.OrdinalIgnoreCase))
                return true;

            return SIDEncodedBinaryAttributes.Contains(attributeName, StringComparer.OrdinalIgnoreCase);
        }

        public static Type GetDotNetSemanticType(string attributeName, string rfc2252Syntax)
        {
            Type semanticTypeBasedOnAttributeName = GetDotNetSemanticTypeBasedOnAttributeName(attributeName);

            if (semanticTypeBasedOnAttributeName != null) //semantic .net types based on attribute names take precedence
                return semanticTypeBasedOnAttributeName;

            // Reached only when no name list matched. For example, objectGUID with a
            // generalized-time syntax has already returned Guid above and never gets here.
            Type semanticTypeBasedOnRFC2252Syntax = GetDotNetSemanticTypeBasedOnRFC2252Syntax(rfc2252Syntax);

            if (semanticTypeBasedOnRFC2252Syntax != null)
                return semanticTypeBasedOnRFC2252Syntax;

            // Thrown when the name is in no name list and the syntax is in neither time list,
            // including when both inputs are null.
            throw new Exception(string.Format("A combination of attributeName {0} and attributeSyntax {1} could not be resolved to a semantic .NET type", attributeName, rfc2252Syntax));
        }

        public static DecodeLDAPValue GetDotNetSemanticConverter(string attributeName, string rfc2252Syntax)
        {
            DecodeLDAPValue decoderBasedOnAttributeName = GetSemanticDecoderBasedOnAttributeName(attributeName);

            if (decoderBasedOnAttributeName != null) //semantic .net types based on attribute names take precedence
                return decoderBasedOnAttributeName;

            // The syntax fallback picks different decoders for the two time syntaxes, even though
            // both report DateTime as the type.
            DecodeLDAPValue decoderBasedOnRFC2252Syntax = GetSemanticDecoderBasedOnRFC2252Syntax(rfc2252Syntax);

            if (decoderBasedOnRFC2252Syntax != null)
                return decoderBasedOnRFC2252Syntax;

            throw new Exception(string.Format("A combination of attributeName {0} and attributeSyntax {1} could not be resolved to a semantic .NET value converter", attributeName, rfc2252Syntax));
        }

        static Type GetDotNetSemanticTypeBasedOnRFC2252Syntax(string rfc2252Syntax)
        {
            if (UTCGeneralizedTimeSyntaxes.Contains(rfc2252Syntax) || GeneralizedTimeSyntaxes.Contains(rfc2252Syntax))
                return Type.GetType("System.DateTime");

            return null;
        }

        /// <summary>
        /// Lists are checked in a fixed order, so a name placed in two lists resolves to the first
        /// match.
        /// </summary>
        static Type GetDotNetSemanticTypeBasedOnAttributeName(string attributeName)
        {
            if (Int64DateTimeEncodedAttributes.Contains(attributeName, StringComparer.OrdinalIgnoreCase))
                return Type.GetType("System.DateTime");

            if (GUIDEncodedBinaryAttributes.Contains(attributeName, StringComparer.OrdinalIgnoreCase))
                return Type.GetType("System.Guid");
            
            if (SIDEncodedBinaryAttributes.Contains(attributeName, StringComparer.OrdinalIgnoreCase))
                return Type.GetType("System.Security.Principal.SecurityIdentifier");
            
            return null;
        }

        /// <summary>
        /// Uses the same lists in the same order as GetDotNetSemanticTypeBasedOnAttributeName, so
        /// each decoder lines up with the type reported for that name. Changing one method without
        /// the other would pair a type with a decoder that does not produce it.
        /// </summary>
        static DecodeLDAPValue GetSemanticDecoderBasedOnAttributeName(string attributeName)
        {
            if (Int64DateTimeEncodedAttributes.Contains(attributeName, StringComparer.OrdinalIgnoreCase))
                return LdapValueDecoder.DecodeInt64EncodedTimeValue;

            if (GUIDEncodedBinaryAttributes.Contains(attributeName, StringComparer.OrdinalIgnoreCase))
                return LdapValueDecoder.DecodeObjectGUIDValue;

            if (SIDEncodedBinaryAttributes.Contains(attributeName, StringComparer.OrdinalIgnoreCase))
                return LdapValueDecoder.DecodeObjectSidValue;

            return null;
        }

        static DecodeLDAPValue GetSemanticDecoderBasedOnRFC2252Syntax(string rfc2252Syntax)
        {
            // Checked before the UTC list, so a syntax placed in both lists gets
            // DecodeGeneralizedTime.
            if (GeneralizedTimeSyntaxes.Contains(rfc2252Syntax))
                return LdapValueDecoder.DecodeGeneralizedTime;

            if (UTCGeneralizedTimeSyntaxes.Contains(rfc2252Syntax))
                return LdapValueDecoder.DecodeUtcGeneralizedTime;
            
            return null;
        }
    }
}
