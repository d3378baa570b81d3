using Microsoft.SqlServer.Dts.Runtime.Wrapper;
using System;
using System.Globalization;

namespace ActiveDirectoryETL.LDAPAttributes.ActiveDirectory
{
    /// <summary>
    /// Maps the Int64 (large integer) syntax to DT_I8; the directory returns the number as text.
    /// The plain-number form of an Int64 attribute, beside the file-time form it derives from, so
    /// the factory's choice between the two has a common type.
    /// </summary>
    public class Int64TypeAttribute : IntegerEncodedTimeValueAttribute
    {
        public Int64TypeAttribute(string name, string type, bool isMultiValue)
            : base(name, type, isMultiValue)
        {
        }

        public override Type DotNetTypeEquivalent
        {
            get { return Type.GetType("System.Int64"); }
        }

        public override DataType SSISTypeEquivalent
        {
            get { return DataType.DT_I8; }
        }

        public override object TranslateValueFromActiveDirectoryFormat(object adAttributeValue)
        {
            return Convert.ToInt64(adAttributeValue, CultureInfo.InvariantCulture);
        }
    }
}
