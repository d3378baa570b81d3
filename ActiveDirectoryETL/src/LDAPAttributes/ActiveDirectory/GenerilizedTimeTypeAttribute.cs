/*
 * Ties attributes of the GeneralizedTime syntax to one .NET and one SSIS type, so the column
 * created at design time and the value converted at run time agree: both report DateTime, and each
 * directory value goes through DecodeUTCGeneralizedTime.
 */
using Microsoft.SqlServer.Dts.Runtime.Wrapper;
using System;
using LDAPETL.LDAPToSSISTDataTypeMappings;

namespace ActiveDirectoryETL.LDAPAttributes.ActiveDirectory
{
    /// <summary>
    /// Maps the GeneralizedTime syntax to DT_DBTIMESTAMP, parsing the directory's UTC text.
    /// </summary>
    public class GenerilizedTimeTypeAttribute : ADAttribute
    {
        public GenerilizedTimeTypeAttribute(string name, string type, bool isMultiValue)
            : base(name, type, isMultiValue)
        {
        }

        public override Type DotNetTypeEquivalent
        {
            // Type.GetType with this full name yields the same type as typeof(DateTime).
            get { return Type.GetType("System.DateTime"); }
        }

        public override DataType SSISTypeEquivalent
        {
            get { return DataType.DT_DBTIMESTAMP; }
        }

        public override object TranslateValueFromActiveDirectoryFormat(object adAttributeValue)
        {
            return ActiveDirectoryValueDecoder.DecodeUTCGeneralizedTime(adAttributeValue);
        }
    }
}
