/*
 * Passes a security-descriptor attribute through unchanged, declaring a byte-array .NET column and
 * a DT_NTEXT SSIS column.
 */
using Microsoft.SqlServer.Dts.Runtime.Wrapper;
using System;

namespace ActiveDirectoryETL.LDAPAttributes.ActiveDirectory
{
    public class NTSecurityDescriptor : ADAttribute
    {
        public NTSecurityDescriptor(string name, string type, bool isMultiValue)
            : base(name, type, isMultiValue)
        {
        }

        public override Type DotNetTypeEquivalent
        {
            get { return Type.GetType("System.Byte[]"); }
        }

        public override DataType SSISTypeEquivalent
        {
            get { return DataType.DT_NTEXT; }
        }

        /// <summary>
        /// No conversion is done, so the column receives whatever object the caller read from the
        /// directory.
        /// </summary>
        public override object TranslateValueFromActiveDirectoryFormat(object adAttributeValue)
        {
            return adAttributeValue;
        }
    }
}
