/*
 * Exposes read-only settings that an implementer supplies: one Int32 string allocation limit and
 * five attribute groups, each typed to a separate encoding category or to attributes that may
 * require expansion.
 */
using System;
using DirectoryServicesProtocolsExtensions.MetaData.SemanticAttributeGroupings;

namespace SsisLdapSource
{
    public interface ILdapToSsisDataMappingPropertiesContainer
    {
        Int32 MaxStringAllocationSize { get; }

        Int64DateTimeEncodedAttributeGroup Int64EncodedAttributeDateTimeAttributes { get; }

        GuidEncodedAttributeGroup GuidEncodedAttributeBinaryAttributes { get; }

        SidEncodedAttributeGroup SidEncodedAttributeBinaryAttributes { get; }

        StringEncodedIntAttributeGroup StringEncodedIntAttributes { get; }

        AttributesWhichMayRequireExpansionGroup AttributesWhichMayRequireExpansion { get; }
    }
}
