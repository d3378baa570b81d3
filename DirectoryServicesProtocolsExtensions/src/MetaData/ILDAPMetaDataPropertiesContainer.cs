using DirectoryServicesProtocolsExtensions.MetaData.SemanticAttributeGroupings;

namespace DirectoryServicesProtocolsExtensions.MetaData
{
    /// <summary>
    /// Converts a raw LDAP attribute value into its semantic .NET equivalent.
    /// </summary>
    /// <param name="value">The raw value.</param>
    public delegate object DecodeLdapValue(object value);

    /// <summary>
    /// Any class wishing to use the LDAP MetaMapFactory must implement this interface
    /// </summary>
    public interface ILdapMetaDataPropertiesContainer
    {
        /// <summary>
        /// Gets the maximum size of the string allocation.
        /// </summary>
        int MaxStringAllocationSize { get; }

        /// <summary>
        /// Gets the Int64DateTimeEncodedAttributeGroup object containing the attributes which are stored in ActiveDirectory as Int64 encoded DateTime Values.
        /// </summary>
        Int64DateTimeEncodedAttributeGroup Int64EncodedAttributeDateTimeAttributes { get; }

        /// <summary>
        /// Gets the GuidEncodedAttributeGroup object containing the attributesw hich are store in Active Directory as binary guid values
        /// </summary>
        GuidEncodedAttributeGroup GuidEncodedAttributeBinaryAttributes { get; }

        /// <summary>
        /// Gets the SidEncodedAttributeGroup object containing the attributes whch are stored in Active Directory as binary sid values
        /// </summary>
        SidEncodedAttributeGroup SidEncodedAttributeBinaryAttributes { get; }

        /// <summary>
        /// Gets the StringEncodedIntAttributeGroup object containing the attributes which are stored in Active Directory as a string which may be quickly cast to an int value.
        /// </summary>
        StringEncodedIntAttributeGroup StringEncodedIntAttributes { get; }
        
        /// <summary>
        /// Gets the AttributesWhichMayRequireExpansionGroup object containing the attributes which may be require expanded queries to retrieve all values from Active Directory.
        /// </summary>
        AttributesWhichMayRequireExpansionGroup AttributesWhichMayRequireExpansion { get; }
    }
}
