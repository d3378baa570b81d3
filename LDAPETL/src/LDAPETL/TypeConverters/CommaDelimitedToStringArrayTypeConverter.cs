/*
 * Lets a string-array property be edited as one comma-separated string and turns it back into an
 * array. Strings are split on every comma with no trimming, and arrays are joined with commas,
 * with no comma left at the end.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;


namespace LDAPETL.TypeConverters
{
    public class CommaDelimitedToStringArrayTypeConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            if (value is string)
            {
                // For example, "cn,mail" becomes ["cn", "mail"], while "cn, mail" keeps the
                // leading space in " mail".
                return Convert.ToString(value, culture).Split(',');
            }
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                var commaDelimitedArrayElements = String.Empty;

                foreach (string arrayElement in (string[])value)
                {
                    commaDelimitedArrayElements += arrayElement + ",";
                }

                // Removes the trailing comma added after the last element, so ["cn", "mail"] gives
                // "cn,mail" and an empty array gives an empty string.
                if (commaDelimitedArrayElements.EndsWith(",", StringComparison.Ordinal))
                    commaDelimitedArrayElements = commaDelimitedArrayElements.Substring(0, commaDelimitedArrayElements.Length - 1);

                return commaDelimitedArrayElements;
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
