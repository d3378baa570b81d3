using System;
using System.Globalization;

namespace SsisLdapSource.DirectoryServicesProtocolsExtensions
{
    public delegate object DecodeLdapValue(object value);

    public static class LdapValueDecoder
    {
        /// <summary>
        /// Turns a string holding a 64-bit count of 100-nanosecond ticks into a UTC DateTime
        /// truncated to whole seconds.
        /// </summary>
        public static object DecodeInt64EncodedTimeValue(object value)
        {
            if (value == null)
            {
                return null;
            }

            if(!(value is string))
            {
                throw new ArgumentException("DecodeInt64EncodedTimeValue expects string as an input");
            }

            long result;
            try
            {
                result = long.Parse(value.ToString());
            }
            catch (FormatException)
            {
                    throw new ArgumentException(string.Format("DecodeInt64EncodedTimeValue expects string parsable to long. Exception occured during an attempt to parse {0}", value));
            }

            // Zero and -1 become the tick origin itself rather than going through FromFileTime.
            if (result == 0 || result == -1)
            {
                // dt is sometimes used as an integer with a value of 0, SSIS/BIDS perform poorly when a value is outside of
                // the range of DateTime.MinValue to DateTime.MaxValue
                return new DateTime(1601, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            }

            // long.MaxValue is kept as DateTime.MaxValue because FromFileTime would throw for it.
            if (result == long.MaxValue)
            {
                //dt (Integer8 (8 Bytes)) attributes hold times that represent the date and time that have elapsed 
                //since 1601 using a 64-bit unsigned integer that represents the number of 100 nanosecond units that have elapsed.
                return DateTime.MaxValue;
            }

            // FromFileTime yields local time, so it is converted back to UTC below; for example
            // 864000000000 ticks is one day after the origin.
            var dateTime = DateTime.FromFileTime(result);

            var universalTime = TimeZoneInfo.ConvertTimeToUtc(dateTime); 

            // Rebuilding from the parts drops sub-second ticks, and the result has Kind
            // Unspecified.
            return new DateTime(universalTime.Year, universalTime.Month, universalTime.Day, universalTime.Hour, universalTime.Minute, universalTime.Second);
        }

        public static object DecodeObjectGUIDValue(object value)
        {
            // The value must be a 16-byte array; any other length makes the Guid constructor
            // throw.
            return new Guid((byte[]) value);
        }

        public static object DecodeObjectSidValue(object value)
        {
            return new System.Security.Principal.SecurityIdentifier((byte[])value, 0).ToString();
        }

        /// <summary>
        /// Expects "yyyyMMddHHmmss.0Z"; any other fraction or suffix leaves text the exact format
        /// rejects.
        /// </summary>
        public static object DecodeUtcGeneralizedTime(object value)
        {
            var valueStrWithTimezoneInfo = (string)value;

            //string formatted UTC style LDAP timestamp, the trailing Z when swapped out with .0Z makes the convertion to String to DT culture invariant
            return DateTime.ParseExact(valueStrWithTimezoneInfo.Replace(".0Z", string.Empty),
                "yyyyMMddHHmmss", null, DateTimeStyles.AdjustToUniversal);
        }

        /// <summary>
        /// Same parse as above, but without AdjustToUniversal.
        /// </summary>
        public static object DecodeGeneralizedTime(object value)
        {
            var valueStrWithTimezoneInfo = (string)value;

            //string formatted UTC style LDAP timestamp, the trailing Z when swapped out with .0Z makes the convertion to String to DT culture invariant
            return DateTime.ParseExact(valueStrWithTimezoneInfo.Replace(".0Z", string.Empty),
                "yyyyMMddHHmmss", null, DateTimeStyles.None);
        }

        public static object DecodeStringEncodedInt(object value)
        {
            // Only strings parsable as Int32 pass; null, non-strings and out-of-range numbers all
            // throw.
            if (value is string sourceAsString)
            {
                if (int.TryParse(sourceAsString, out var result))
                {
                    return result;
                }
            }

            throw new ArgumentException("Unable to convert string to Int in DecodeStringEncodedInt");
        }
    }
}
