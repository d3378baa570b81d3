using System;

namespace DirectoryServicesProtocolsExtensions.MetaData
{
    /// <summary>
    /// How one directory attribute becomes .NET values: the type its values are read as, the
    /// type and decoder they are turned into, and how many values it may hold.
    /// </summary>
    public class LdapAttributeMetaMap
    {
        public LdapAttributeMetaMap(string ldapDisplayName, Type rawDotNetTypeEquivalent, Type semanticDotNetTypeEquivalent,
            DecodeLdapValue semanticValueConversionFunction, bool isMultiValued, bool expansionMayBeRequired)
        {
            LdapDisplayName = ldapDisplayName;
            RawDotNetTypeEquivalent = rawDotNetTypeEquivalent;
            SemanticDotNetTypeEquivalent = semanticDotNetTypeEquivalent;
            SemanticValueConversionFunction = semanticValueConversionFunction;
            IsMultiValued = isMultiValued;
            ExpansionMayBeRequired = expansionMayBeRequired;
        }

        /// <summary>
        /// The name as the schema spells it.
        /// </summary>
        public string LdapDisplayName { get; private set; }

        public Type RawDotNetTypeEquivalent { get; private set; }

        /// <summary>
        /// Null when the raw values are used as they come.
        /// </summary>
        public Type SemanticDotNetTypeEquivalent { get; private set; }

        /// <summary>
        /// Null exactly when SemanticDotNetTypeEquivalent is null.
        /// </summary>
        public DecodeLdapValue SemanticValueConversionFunction { get; private set; }

        public bool IsMultiValued { get; private set; }

        /// <summary>
        /// True for attributes whose values the server may withhold, to be read by range
        /// retrieval.
        /// </summary>
        public bool ExpansionMayBeRequired { get; private set; }
    }
}
