/*
 * Converts between one comma-separated string and a string array, so a string-array property can
 * be typed as a single line and shown back the same way. Values of any other type are passed to
 * the base TypeConverter.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace SsisLdapSource.InstantiationTime
{
    public class CommaDelimitedToStringArrayTypeConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var sv = value as string;

            if(sv != null)
            {
                // Split neither trims nor drops empty parts. "cn, mail" gives "cn" and " mail",
                // and an empty string gives one empty element.
                return Convert.ToString(value, culture).Split(',');
            }

            return base.ConvertFrom(context, culture, value);
        }


        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                var results = string.Empty;

                foreach (var s in (string[])value)
                {
                    results += s + ",";
                }

                ///////////////////////////////////////
                // Remove trailing comma if necessary //
                ///////////////////////////////////////
                if (results.EndsWith(",", StringComparison.Ordinal))
                {
                    // Every element had a comma appended, so the last one is dropped.
                    // {"cn","mail"} builds "cn,mail," and returns "cn,mail". An empty array leaves
                    // an empty string.
                    results = results.Substring(0, results.Length - 1);
                }


                return results;
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
