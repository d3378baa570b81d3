/*
 * Holds a set of LDAP attribute names in a list. The five subclasses add nothing but their type,
 * and that type tells which encoding or handling the names share. Each subclass offers an empty
 * constructor and one that passes a caller's list to the base.
 */
using System.Collections.Generic;

namespace DirectoryServicesProtocolsExtensions.MetaData.SemanticAttributeGroupings
{
    public abstract class SemanticAttributeGroup
    {
        private readonly List<string> attributes;

        protected SemanticAttributeGroup()
        {
            attributes = new List<string>();
        }

        /// <summary>
        /// A null list is replaced by an empty one; any other list is stored as given, not copied,
        /// so later changes by the caller show through Members.
        /// </summary>
        protected SemanticAttributeGroup(List<string> attributes)
        {
            if (attributes == null)
            {
                attributes = new List<string>();
            }
            this.attributes = attributes;
        }

        /// <summary>
        /// Returns the stored list itself, so callers can add or remove names in place.
        /// </summary>
        public List<string> Members => attributes;
    }

    public class AttributesWhichMayRequireExpansionGroup : SemanticAttributeGroup

    {
        public AttributesWhichMayRequireExpansionGroup()
        {
        }

        public AttributesWhichMayRequireExpansionGroup(List<string> attributes) : base(attributes)
        {
        }
    }

    public class GuidEncodedAttributeGroup : SemanticAttributeGroup
    {
        public GuidEncodedAttributeGroup()
        {
        }

        public GuidEncodedAttributeGroup(List<string> attributes) : base(attributes)
        {
        }
    }

    public class Int64DateTimeEncodedAttributeGroup : SemanticAttributeGroup
    {
        public Int64DateTimeEncodedAttributeGroup()
        {
        }

        public Int64DateTimeEncodedAttributeGroup(List<string> attributes) : base(attributes)
        {
        }
    }

    public class SidEncodedAttributeGroup : SemanticAttributeGroup
    {
        public SidEncodedAttributeGroup()
        {
        }

        public SidEncodedAttributeGroup(List<string> attributes) : base(attributes)
        {
        }
    }

    public class StringEncodedIntAttributeGroup : SemanticAttributeGroup
    {
        public StringEncodedIntAttributeGroup()
        {
        }

        public StringEncodedIntAttributeGroup(List<string> attributes) : base(attributes)
        {
        }
    }
}
