/*
 * Reads a date stored as a 64-bit file-time count and outputs it as a UTC DateTime, typed
 * DT_DBTIMESTAMP for SSIS.
 */
using System;
using Microsoft.SqlServer.Dts.Runtime.Wrapper;

namespace ActiveDirectoryETL.LDAPAttributes.ActiveDirectory
{
    public class IntegerEncodedTimeValueAttribute : ADAttribute
    {
        public IntegerEncodedTimeValueAttribute(string name, string type, bool isMultiValue)
            : base(name, type, isMultiValue)
        {
        }

        public override Type DotNetTypeEquivalent
        {
            get { return Type.GetType("System.DateTime"); }
        }

        public override DataType SSISTypeEquivalent
        {
            get { return DataType.DT_DBTIMESTAMP; }
        }

        public override object TranslateValueFromActiveDirectoryFormat(object adAttributeValue)
        {
            // The directory returns the number as text.
            var integerEncodedActiveDirectoryDateTimeAttribute = long.Parse(adAttributeValue.ToString());

            // 0, -1 and Int64.MaxValue are read as no real date, and each becomes the largest
            // DateTime as UTC, cut to whole seconds: the last second of year 9999.
            if (integerEncodedActiveDirectoryDateTimeAttribute == 0L ||
                integerEncodedActiveDirectoryDateTimeAttribute == -1L ||
                integerEncodedActiveDirectoryDateTimeAttribute == Int64.MaxValue)
            {
                return new DateTime(DateTime.MaxValue.Year,
                    DateTime.MaxValue.Month,
                    DateTime.MaxValue.Day,
                    DateTime.MaxValue.Hour,
                    DateTime.MaxValue.Minute,
                    DateTime.MaxValue.Second,
                    DateTimeKind.Utc);
            }
            // FromFileTime yields local time, which is turned back into UTC; the result is rebuilt
            // without its fractions of a second and with an unspecified Kind, so 10:15:30.75
            // becomes 10:15:30.
            var dt = DateTime.FromFileTime(integerEncodedActiveDirectoryDateTimeAttribute);
                var utcDt = TimeZoneInfo.ConvertTimeToUtc(dt);
                return new DateTime(utcDt.Year,
                    utcDt.Month,
                    utcDt.Day,
                    utcDt.Hour,
                    utcDt.Minute,
                    utcDt.Second);
        }
    }
}
