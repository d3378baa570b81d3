/*
 * Supplies metadata settings as read-only properties: the largest size allowed for a
 * variable-length value, and the five semantic attribute groups that say which attributes get
 * date-time, GUID, SID or integer decoding and which may need range expansion.
 */
using DirectoryServicesProtocolsExtensions.MetaData.SemanticAttributeGroupings;

namespace SsisLdapSource.DirectoryServicesProtocolsExtensions
{
    public interface ILdapMetaDataPropertiesContainer
    {
        /// <summary>
        /// The maximum permitted size of a variable length data type.
        /// </summary>
        int MaxStringAllocationSize { get; }

        Int64DateTimeEncodedAttributeGroup Int64EncodedAttributeDateTimeAttributes { get; }
        
        GuidEncodedAttributeGroup GuidEncodedAttributeBinaryAttributes { get; }
        
        SidEncodedAttributeGroup SidEncodedAttributeBinaryAttributes { get; }

        StringEncodedIntAttributeGroup StringEncodedIntAttributes { get; }

        AttributesWhichMayRequireExpansionGroup AttributesWhichMayRequireExpansion { get; }
    }
}
