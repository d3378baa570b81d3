using System;
using System.Globalization;
using System.Security.Principal;

namespace DirectoryServicesProtocolsExtensions.MetaData
{
    /// <summary>
    /// Decoders for raw directory values; each takes and returns object so it can be stored as a
    /// DecodeLdapValue delegate.
    /// </summary>
    public static class LdapValueDecoder
    {
        /// <summary>
        /// Decodes the int64 encoded time value. Returns a DateTime Object.
        /// </summary>
        /// <param name="value">The object value.</param>
        /// <exception cref="System.ArgumentException">DecodeInt64EncodedTimeValue expects string as an input</exception>
        /// <remarks>
        /// Active Directory works in 100-nanosecond interval Int64-Encoded values and begins counting from 1601-01-01 00:00:00 (unless it never expires, then it is 9223372036854775807)
        /// However, Active Directory does deal with Leap-Years so an simple addition to 1601 will not suffice in most cases.  Microsoft already has this logic in their
        /// DateTime.FromFileTime function.
        /// </remarks>
        public static object DecodeInt64EncodedTimeValue(object value)
        {
            // A null input passes straight through as null instead of raising an error.
            if (value == null)
                return null;

            if (!(value is string))
                throw new ArgumentException("DecodeInt64EncodedTimeValue expects string as an input");

            long int64Value;
            try
            {
                // Only a FormatException is turned into an ArgumentException; an out-of-range
                // number still surfaces as an OverflowException.
                int64Value = long.Parse(value.ToString());
            }
            catch (FormatException)
            {
                throw new ArgumentException(
                    string.Format(
                        "DecodeInt64EncodedTimeValue expects string parsable to long. Exception occured during an attempt to parse {0}",
                        value));
            }

            //Time If Never Expires
            if (int64Value == 0 || int64Value == -1)
            {
                // Zero and -1 both come back as the 1601-01-01 UTC epoch, not as a never-expires
                // marker such as DateTime.MaxValue.
                return new DateTime(1601, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            }

            // Timestamp Will Never Decay
            if (int64Value == long.MaxValue)
            {
                // long.MaxValue cannot be passed to FromFileTime, so it is mapped to
                // DateTime.MaxValue before that call.
                return DateTime.MaxValue;
            }

            /*
             * Use TimeZoneInfo to Convert as directed by MSDN.
             */

            var timeFromFiletime = DateTime.FromFileTime(int64Value);

            //Convert Universal and Remove MS
            var timeFromFiletimeUtc = TimeZoneInfo.ConvertTimeToUtc(timeFromFiletime);
            // Rebuilding from the components drops fractional seconds, and the result has Kind
            // Unspecified even though it holds UTC. For example, 12:00:00.750 becomes 12:00:00.
            return new DateTime(timeFromFiletimeUtc.Year, timeFromFiletimeUtc.Month, timeFromFiletimeUtc.Day,
                timeFromFiletimeUtc.Hour, timeFromFiletimeUtc.Minute, timeFromFiletimeUtc.Second);
        }

        /// <summary>
        /// Decodes the object GUID value returning a GUID object.
        /// </summary>
        /// <param name="value">The object value.</param>
        public static object DecodeObjectGUIDValue(object value)
        {
            // The byte array must be exactly 16 bytes long or the Guid constructor throws.
            return new Guid((byte[]) value);
        }

        /// <summary>
        /// Decodes the object SID value.
        /// </summary>
        /// <param name="value">The object value.</param>
        public static object DecodeObjectSidValue(object value)
        {
            // The SID is returned as a string, not as a SecurityIdentifier, so the column type has
            // to be string.
            return new SecurityIdentifier((byte[]) value, 0).ToString();
        }


        /// <summary>
        /// Decodes the UTC generalized time.
        /// </summary>
        /// <param name="value">The value.</param>
        public static object DecodeUtcGeneralizedTime(object value)
        {
            var strValue = (String) value; //20051126012213.0Z
            // Only a trailing ".0Z" is removed; any other fraction or zone suffix makes ParseExact
            // throw. For example, "20051126012213.0Z" becomes "20051126012213".
            return DateTime.ParseExact(strValue.Replace(".0Z", String.Empty), "yyyyMMddHHmmss", null,
                DateTimeStyles.AdjustToUniversal);
        }

        /// <summary>
        /// Decodes the generalized time.
        /// </summary>
        /// <param name="value">The value.</param>
        public static object DecodeGeneralizedTime(object value)
        {
            var strValue = (String) value; //20051126012213.0Z
            // Unlike the UTC variant, the parsed value is not adjusted, so it keeps Kind
            // Unspecified.
            return DateTime.ParseExact(strValue.Replace(".0Z", String.Empty), "yyyyMMddHHmmss", null, DateTimeStyles.None);
        }

        /// <summary>
        /// Decodes the string encoded int.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <exception cref="System.ArgumentException">Unable to convert string to Int in DecodeStringEncodedInt</exception>
        public static object DecodeStringEncodedInt(object value)
        {
            // A non-string input, including null, falls through to the same exception as an
            // unparsable string.
            var strValue = value as string;
            if (strValue != null)
            {
                int intValue;
                if (int.TryParse(strValue, out intValue))
                    return intValue;
            }
            throw new ArgumentException("Unable to convert string to Int in DecodeStringEncodedInt");
        }
    }
}
