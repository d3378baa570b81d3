/*
 * Maps a binary GUID attribute to a System.Guid column and the SSIS DT_GUID type.
 */
using Microsoft.SqlServer.Dts.Runtime.Wrapper;
using System;

namespace ActiveDirectoryETL.LDAPAttributes.ActiveDirectory
{
    public class GUIDTypeAttribute : ADAttribute
    {
        public GUIDTypeAttribute(string name, string type, bool isMultiValue)
            : base(name, type, isMultiValue)
        {
        }

        public override Type DotNetTypeEquivalent
        {
            get { return Type.GetType("System.Guid"); }
        }

        public override DataType SSISTypeEquivalent
        {
            get { return DataType.DT_GUID; }
        }

        public override object TranslateValueFromActiveDirectoryFormat(object adAttributeValue)
        {
            // The value must be a byte array of exactly 16 bytes; anything else fails the cast or
            // the Guid constructor.
            return new Guid((byte[]) adAttributeValue);
        }
    }
}
