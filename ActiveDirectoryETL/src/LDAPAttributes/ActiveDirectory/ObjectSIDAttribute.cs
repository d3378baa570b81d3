/*
 * Turns the binary objectSid value into its text form and exposes it as a single-valued string
 * column of length 65.
 */
using Microsoft.SqlServer.Dts.Runtime.Wrapper;
using System;
using System.Security.Principal;

namespace ActiveDirectoryETL.LDAPAttributes.ActiveDirectory
{
    public class ObjectSIDAttribute : StringTypeAttribute
    {
        public ObjectSIDAttribute() : base("objectSid", "SID", false, 65)
        {
        }

        public override Type DotNetTypeEquivalent
        {
            get { return Type.GetType("System.String"); }
        }

        public override DataType SSISTypeEquivalent
        {
            get { return DataType.DT_WSTR; }
        }

        public override object TranslateValueFromActiveDirectoryFormat(object adAttributeValue)
        {
            // The bytes are read from offset 0, and SecurityIdentifier's ToString gives the usual
            // S-1-... notation.
            return new SecurityIdentifier((byte[]) adAttributeValue, 0).ToString();
        }
    }
}
