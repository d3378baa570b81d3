/*
 * Recognises the few Active Directory attributes whose raw values need decoding and builds a type
 * map with the matching decoder for each. Name matching is case-insensitive because every lookup
 * upper-cases the name before checking the fixed lists. IsAttributeCustomEncoded should be checked
 * first, because ProcessCustomEncodingCases throws for any name that is not in a list.
 */
using System;
using System.Collections.Generic;
using Microsoft.SqlServer.Dts.Runtime.Wrapper;

namespace LDAPETL.LDAPToSSISTDataTypeMappings
{
    public static class ActiveDirectoryEncodedAttributeMapper
    {
        // only put attributes you have tested encoding for
        private static readonly List<string> TimeEncodedInt64Attributes = new List<string>
                                                                       {
                                                                           "LASTLOGONTIMESTAMP",
                                                                           "LASTLOGON",
                                                                           "PWDLASTSET",
                                                                           "ACCOUNTEXPIRES"
                                                                       };

        private static readonly List<string> GuidEncodedBinaryAttributes = new List<string>
                                                                            {
                                                                                "OBJECTGUID"
                                                                            };

        private static readonly List<string> SidEncodedBinaryAttributes = new List<string>
                                                                            {
                                                                                "OBJECTSID"
                                                                            };

        public static LDAPAttributeMetaMap ProcessCustomEncodingCases(string attributeName)
        {
            // For example, "pwdLastSet" becomes "PWDLASTSET" and so gets the time map.
            if (TimeEncodedInt64Attributes.Contains(attributeName.ToUpperInvariant()))
            {
                return BuildInt64TimeEncodedMap();
            }
            if (GuidEncodedBinaryAttributes.Contains(attributeName.ToUpperInvariant()))
            {
                return BuildGuidEncodedMap();
            }
            if (SidEncodedBinaryAttributes.Contains(attributeName.ToUpperInvariant()))
            {
                return BuildSidEncodedMap();
            }

            // Reached only when the name is in none of the three lists, which
            // IsAttributeCustomEncoded checks beforehand.
            throw new Exception("Unexpected custom encoded attribute detected:" + attributeName);
        }

        public static bool IsAttributeCustomEncoded(string attributeName)
        {
            return TimeEncodedInt64Attributes.Contains(attributeName.ToUpperInvariant()) ||
                   GuidEncodedBinaryAttributes.Contains(attributeName.ToUpperInvariant()) ||
                       SidEncodedBinaryAttributes.Contains(attributeName.ToUpperInvariant());
        }

        private static LDAPAttributeMetaMap BuildInt64TimeEncodedMap()
        {
            // Timestamp attributes are exposed to SSIS as DT_DBTIMESTAMP, with the decoder turning
            // the stored number into a DateTime.
            return new LDAPAttributeMetaMap(Type.GetType("System.DateTime"), DataType.DT_DBTIMESTAMP,
                ActiveDirectoryValueDecoder.DecodeInt64EncodedTimeValue);
        }

        private static LDAPAttributeMetaMap BuildGuidEncodedMap()
        {
            return new LDAPAttributeMetaMap(Type.GetType("System.Guid"), DataType.DT_GUID,
                ActiveDirectoryValueDecoder.DecodeObjectGUIDValue);
        }

        private static LDAPAttributeMetaMap BuildSidEncodedMap()
        {
            // The SID map is the only one of the three that marks its length as variable, matching
            // its DT_BYTES output type.
            return new LDAPAttributeMetaMap(Type.GetType("System.Security.Principal.SecurityIdentifier"), DataType.DT_BYTES, ActiveDirectoryValueDecoder.DecodeObjectSIDValue,
                true);
        }
    }
}
