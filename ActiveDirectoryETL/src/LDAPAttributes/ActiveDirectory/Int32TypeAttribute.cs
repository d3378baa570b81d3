/*
 * Types attributes of the Int syntax as Int32 and DT_I4 and converts each value, which the
 * directory returns as text, into an Int32.
 */
using Microsoft.SqlServer.Dts.Runtime.Wrapper;
using System;
using System.Globalization;

namespace ActiveDirectoryETL.LDAPAttributes.ActiveDirectory
{
    /// <summary>
    /// Maps the Int syntax to DT_I4; the directory returns the number as text.
    /// </summary>
    public class Int32TypeAttribute : ADAttribute
    {
        public Int32TypeAttribute(string name, string type, bool isMultiValue)
            : base(name, type, isMultiValue)
        {
        }

        public override Type DotNetTypeEquivalent
        {
            get { return Type.GetType("System.Int32"); }
        }

        public override DataType SSISTypeEquivalent
        {
            get { return DataType.DT_I4; }
        }

        public override object TranslateValueFromActiveDirectoryFormat(object adAttributeValue)
        {
            // Invariant culture keeps parsing the same under any machine locale; text that is not
            // an integer throws FormatException, a value outside the Int32 range throws
            // OverflowException, and a null value gives 0.
            return Convert.ToInt32(adAttributeValue, CultureInfo.InvariantCulture);
        }
    }
}
