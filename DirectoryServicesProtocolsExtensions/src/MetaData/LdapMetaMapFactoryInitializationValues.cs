/*
 * Carries the five semantic attribute groups (GUID-encoded, SID-encoded, Int64 date-time,
 * string-encoded integer, and attributes that may need range expansion) and exposes the member
 * names of each group. The parameterless constructor starts every group empty, while the other
 * constructor takes all five from the caller. Each property reads straight through to its group's
 * Members, so later changes to a group's list show up here.
 */
using System.Collections.Generic;
using DirectoryServicesProtocolsExtensions.MetaData.SemanticAttributeGroupings;

namespace DirectoryServicesProtocolsExtensions.MetaData
{
    public class LdapMetaMapFactoryInitializationValues
    {
        private readonly AttributesWhichMayRequireExpansionGroup attributesWhichMayRequireExpansionGroup;
        private readonly GuidEncodedAttributeGroup guidEncodedAttributeGroup;
        private readonly SidEncodedAttributeGroup sidEncodedAttributeGroup;
        private readonly Int64DateTimeEncodedAttributeGroup int64DateTimeEncodedAttributeGroup;
        private readonly StringEncodedIntAttributeGroup stringEncodedIntAttributeGroup;

        public LdapMetaMapFactoryInitializationValues()
        {
            guidEncodedAttributeGroup = new GuidEncodedAttributeGroup();
            int64DateTimeEncodedAttributeGroup = new Int64DateTimeEncodedAttributeGroup();
            sidEncodedAttributeGroup = new SidEncodedAttributeGroup();
            stringEncodedIntAttributeGroup = new StringEncodedIntAttributeGroup();
            attributesWhichMayRequireExpansionGroup = new AttributesWhichMayRequireExpansionGroup();
        }

        /// <summary>
        /// Keeps the given groups with no null checks and no copies; a null group only fails later,
        /// with a NullReferenceException when its property is read.
        /// </summary>
        public LdapMetaMapFactoryInitializationValues(
            GuidEncodedAttributeGroup guidEncodedAttributeGroup,
            SidEncodedAttributeGroup sidEncodedAttributeGroup,
            Int64DateTimeEncodedAttributeGroup int64DateTimeEncodedAttributeGroup,
            StringEncodedIntAttributeGroup stringEncodedIntAttributeGroup,
            AttributesWhichMayRequireExpansionGroup attributesWhichMayRequireExpansionGroup)
        {
            this.guidEncodedAttributeGroup = guidEncodedAttributeGroup;
            this.int64DateTimeEncodedAttributeGroup = int64DateTimeEncodedAttributeGroup;
            this.sidEncodedAttributeGroup = sidEncodedAttributeGroup;
            this.stringEncodedIntAttributeGroup = stringEncodedIntAttributeGroup;
            this.attributesWhichMayRequireExpansionGroup = attributesWhichMayRequireExpansionGroup;
        }

        /// <summary>
        /// Only this property is typed as List&lt;string&gt;; it returns the group's own list, so
        /// adding a name here also adds it to the group.
        /// </summary>
        public List<string> AttributesWhichMayRequireExpansion => attributesWhichMayRequireExpansionGroup.Members;

        public IEnumerable<string> Int64DateTimeEncodedAttributes => int64DateTimeEncodedAttributeGroup.Members;

        public IEnumerable<string> GuidEncodedBinaryAttributes => guidEncodedAttributeGroup.Members;

        public IEnumerable<string> SidEncodedBinaryAttributes => sidEncodedAttributeGroup.Members;

        public IEnumerable<string> StringEncodedIntAttributes => stringEncodedIntAttributeGroup.Members;
    }
}
