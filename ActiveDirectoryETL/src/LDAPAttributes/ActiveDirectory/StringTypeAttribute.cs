/*
 * Describes a text attribute, typed System.String and DT_WSTR, whose value passes through
 * unchanged and whose MaxLength is fixed when it is built.
 */
using Microsoft.SqlServer.Dts.Runtime.Wrapper;
using System;
using System.Security.Principal;

namespace ActiveDirectoryETL.LDAPAttributes.ActiveDirectory
{
    public class StringTypeAttribute : ADAttribute
    {
        /// <summary>
        /// The factory fills this from the schema's upper range or from its own fallback length,
        /// which may be 0.
        /// </summary>
        private readonly int upperRange;

        public StringTypeAttribute(string name, string type, bool isMultiValue, int range)
            : base(name, type, isMultiValue)
        {
            upperRange = range;
        }

        public override int MaxLength
        {
            get { return upperRange; }
        }

        public override Type DotNetTypeEquivalent
        {
            get { return Type.GetType("System.String"); }
        }

        public override DataType SSISTypeEquivalent
        {
            get { return DataType.DT_WSTR; }
        }

        public override object TranslateValueFromActiveDirectoryFormat(object adAttributeValue)
        {
            return adAttributeValue;
        }
    }
}
