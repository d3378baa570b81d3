using System;
using System.Security.Principal;

namespace LDAPETL.LDAPToSSISTDataTypeMappings
{
    public static class ActiveDirectoryValueDecoder
    {
        // active directory stores date time stored in direct datetime gets returned as int64 values
        // these values need decoding first into int64 and must be converted into a DateTime object
        public static object DecodeInt64EncodedTimeValue(object value)
        {
            // The value arrives as a string or boxed number, so it is parsed from its text form
            // and a non-numeric value throws FormatException.
            long fileTime = long.Parse(value.ToString());
            // Zero, -1 and long.MaxValue are sentinel values rather than real times, so they map
            // to a fixed far-future value instead of being converted.
            if (fileTime == 0 ||
                fileTime == -1 ||
                fileTime == long.MaxValue)
            {
                // Rebuilt from components so the milliseconds and ticks of DateTime.MaxValue are
                // dropped, giving 9999-12-31 23:59:59 with Kind set to Utc.
                return new DateTime(DateTime.MaxValue.Year, DateTime.MaxValue.Month, DateTime.MaxValue.Day,
                    DateTime.MaxValue.Hour, DateTime.MaxValue.Minute, DateTime.MaxValue.Second, DateTimeKind.Utc);
            }
            else
            {
                // FromFileTime yields local time and ConvertTimeToUtc turns it back into UTC,
                // which is needed because the raw value counts 100-nanosecond ticks since 1601
                // UTC, not milliseconds.
                DateTime d = TimeZoneInfo.ConvertTimeToUtc(DateTime.FromFileTime(fileTime));
                // Rebuilding from components drops sub-second precision and leaves Kind
                // Unspecified, so the timestamp column receives whole seconds.
                return new DateTime(d.Year, d.Month, d.Day, d.Hour, d.Minute, d.Second);
            }
        }

        // active directory stores objectGUID as binary guids
        // this needs to be decoded into a proper guid
        public static object DecodeObjectGUIDValue(object value)
        {
            // Guid(byte[]) requires exactly 16 bytes and throws otherwise.
            return new Guid((byte[])value);
        }

        // active directory stores domain SIDs as binary SIDs
        // this needs to be decoded into a proper string format
        public static object DecodeObjectSIDValue(object value)
        {
            // The SID is read starting at offset 0 of the byte array.
            return new SecurityIdentifier((byte[])value, 0);
        }

        public static object DecodeUTCGeneralizedTime(object value)
        {
            var attributeValue = (string)value;
            // Only a literal ".0Z" suffix is removed; any other fractional or zone suffix leaves
            // text that fails the exact format and throws FormatException.
            return DateTime.ParseExact(attributeValue.Replace(".0Z", string.Empty),
                    "yyyyMMddHHmmss",
                    null,
                    System.Globalization.DateTimeStyles.AdjustToUniversal);
        }
    }
}
