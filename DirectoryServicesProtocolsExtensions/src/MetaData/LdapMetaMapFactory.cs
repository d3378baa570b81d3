using System;
using System.Collections.Generic;
using System.Linq;

namespace DirectoryServicesProtocolsExtensions.MetaData
{
    /// <summary>
    /// Builds an LdapAttributeMetaMap from an attribute's schema definition and the attribute-name
    /// groups it was given.
    /// </summary>
    public class LdapMetaMapFactory
    {
        private const string GeneralizedTimeSyntax = "1.3.6.1.4.1.1466.115.121.1.24";
        private const string UtcTimeSyntax = "1.3.6.1.4.1.1466.115.121.1.53";

        private readonly LdapMetaMapFactoryInitializationValues initializationValues;

        public LdapMetaMapFactory(LdapMetaMapFactoryInitializationValues initializationValues)
        {
            this.initializationValues = initializationValues;
        }

        /// <summary>
        /// The raw type comes from the syntax. The groups are matched by name, ignoring case, and
        /// take precedence over the two time syntaxes; an attribute matching none keeps its raw
        /// values.
        /// </summary>
        public LdapAttributeMetaMap CreateLdapAttributeMetaMap(string ldapDisplayName, string attributeSyntax, bool isSingleValued)
        {
            var rawType = LdapTypeToRowDotNetTypeMapper.GetRawDotNetType(attributeSyntax);
            var expansionMayBeRequired = IsIn(initializationValues.AttributesWhichMayRequireExpansion, ldapDisplayName);

            Type semanticType = null;
            DecodeLdapValue decoder = null;

            if (IsIn(initializationValues.Int64DateTimeEncodedAttributes, ldapDisplayName))
            {
                semanticType = typeof(DateTime);
                decoder = LdapValueDecoder.DecodeInt64EncodedTimeValue;
            }
            else if (IsIn(initializationValues.GuidEncodedBinaryAttributes, ldapDisplayName))
            {
                semanticType = typeof(Guid);
                decoder = LdapValueDecoder.DecodeObjectGUIDValue;
            }
            else if (IsIn(initializationValues.SidEncodedBinaryAttributes, ldapDisplayName))
            {
                // The SID decoder gives the text form (S-1-5-...).
                semanticType = typeof(string);
                decoder = LdapValueDecoder.DecodeObjectSidValue;
            }
            else if (IsIn(initializationValues.StringEncodedIntAttributes, ldapDisplayName))
            {
                semanticType = typeof(int);
                decoder = LdapValueDecoder.DecodeStringEncodedInt;
            }
            else if (attributeSyntax == GeneralizedTimeSyntax)
            {
                semanticType = typeof(DateTime);
                decoder = LdapValueDecoder.DecodeGeneralizedTime;
            }
            else if (attributeSyntax == UtcTimeSyntax)
            {
                semanticType = typeof(DateTime);
                decoder = LdapValueDecoder.DecodeUtcGeneralizedTime;
            }

            return new LdapAttributeMetaMap(ldapDisplayName, rawType, semanticType, decoder, !isSingleValued, expansionMayBeRequired);
        }

        private static bool IsIn(IEnumerable<string> group, string ldapDisplayName)
        {
            return group.Contains(ldapDisplayName, StringComparer.OrdinalIgnoreCase);
        }
    }
}
