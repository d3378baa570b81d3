/*
 * Turns an attribute name into an ADAttribute subclass by reading its syntax, single-valued flag
 * and upper range from the directory schema reached through a DirectoryContext. CreateAttribute
 * maps the syntax name to a string, time, integer, GUID, SID or security-descriptor attribute, and
 * throws UnknownActiveDirectoryAttributeTypeException for anything it does not map. Each helper
 * looks the schema property up again, so one CreateAttribute call makes up to four schema lookups.
 */
using System;
using System.DirectoryServices.ActiveDirectory;
using System.Globalization;
using ActiveDirectoryETL.DesignTime.Validation;

namespace ActiveDirectoryETL.LDAPAttributes.ActiveDirectory
{
    public class ActiveDirectoryAttributeFactory
    {
        /// <summary>
        /// Stays 0 when the one-argument constructor is used, so a string attribute whose schema
        /// entry has no upper range then gets a MaxLength of 0.
        /// </summary>
        private readonly int stringBasedAttributeMaxLength;
        private readonly DirectoryContext schemaConnectionContext;

        public ActiveDirectoryAttributeFactory(DirectoryContext schemaDirectoryContext)
        {
            schemaConnectionContext = schemaDirectoryContext;
        }

        public ActiveDirectoryAttributeFactory(DirectoryContext schemaDirectoryContext, int stringBasedAttributeMaxLength)
        {
            schemaConnectionContext = schemaDirectoryContext;
            this.stringBasedAttributeMaxLength = stringBasedAttributeMaxLength;
        }

        public ADAttribute CreateAttribute(string attributeName)
        {
            var adAttributeType = GetADAttributeType(attributeName);
            var multiValue = IsMultiValue(attributeName);
            // The range is read for every attribute, but only the string-typed branches use it.
            var range = GetUpperRange(attributeName);

            // The syntax comes from an enum member name, so DirectoryString becomes
            // DIRECTORYSTRING; syntaxes not listed here, such as Bool, reach the default branch
            // and throw.
            switch (adAttributeType.ToUpper(CultureInfo.InvariantCulture))
            {
                case "DIRECTORYSTRING":
                    return new StringTypeAttribute(attributeName, "DIRECTORYSTRING", multiValue, range);
                case "CASEIGNORESTRING":
                    return new StringTypeAttribute(attributeName, "CASEIGNORESTRING", multiValue, range);
                case "DN":
                    return new StringTypeAttribute(attributeName, "DN", multiValue, range);
                case "SID":
                    // Only objectSID passes, matched case-insensitively; its attribute fixes its
                    // own name, length 65 and single value, so the schema values read above are
                    // not used.
                    if (attributeName.ToUpper(CultureInfo.InvariantCulture).Equals("OBJECTSID")) return new ObjectSIDAttribute();
                    throw new UnknownActiveDirectoryAttributeTypeException("Attribute " + attributeName +
                                                                           " is of type SID, currently only objectSID is supported for extraction");
                case "GENERALIZEDTIME":
                    return new GenerilizedTimeTypeAttribute(attributeName, "GENERALIZEDTIME", multiValue);
                case "OCTETSTRING":
                    if (attributeName.ToUpper(CultureInfo.InvariantCulture).Equals("OBJECTGUID")) return new ObjectGUIDAttribute();
                    throw new UnknownActiveDirectoryAttributeTypeException("Attribute " + attributeName +
                                                                           " is of type octetstring, currently only objectGUID is supported for extraction");
                case "INT64":
                    // These four names are read as file-time dates; any other Int64 attribute
                    // stays a plain 64-bit integer.
                    var attributeCanBeInputtedAsIntegerEncodedTimeValue =
                        attributeName.ToUpper(CultureInfo.InvariantCulture).Equals("LASTLOGONTIMESTAMP") ||
                        attributeName.ToUpper(CultureInfo.InvariantCulture).Equals("LASTLOGON") || attributeName.ToUpper(CultureInfo.InvariantCulture).Equals("PWDLASTSET") ||
                        attributeName.ToUpper(CultureInfo.InvariantCulture).Equals("ACCOUNTEXPIRES");
                    return attributeCanBeInputtedAsIntegerEncodedTimeValue
                        ? new IntegerEncodedTimeValueAttribute(attributeName, "INT64", multiValue)
                        : new Int64TypeAttribute(attributeName, "INT64", multiValue);
                case "INT":
                    return new Int32TypeAttribute(attributeName, "INT", multiValue);
                case "SECURITYDESCRIPTOR":
                    // The schema's multi-value flag is not used here: the attribute is always
                    // built as single-valued.
                    return new NTSecurityDescriptor(attributeName, "SecurityDescriptor", false);
                default:
                    throw new UnknownActiveDirectoryAttributeTypeException(
                        "Component encountered unknown Active Directory attribute type:" + adAttributeType);
            }
        }

        /// <summary>
        /// Example: a schema upper range of 256 gives 256; with no upper range it falls back to
        /// stringBasedAttributeMaxLength. The property is fetched a second time to read the value.
        /// </summary>
        private int GetUpperRange(string attributeName)
        {
            if (IsUpperRangeDefined(attributeName))
            {
                var schemaProperty =
                    ActiveDirectorySchemaProperty.FindByName(schemaConnectionContext, attributeName);
                return schemaProperty.RangeUpper.Value;
            }

            return stringBasedAttributeMaxLength;
        }

        private bool IsUpperRangeDefined(string attributeName)
        {
            var schemaProperty = ActiveDirectorySchemaProperty.FindByName(schemaConnectionContext, attributeName);
            return schemaProperty.RangeUpper.HasValue;
        }

        /// <summary>
        /// Multi-valued is the negation of the schema's single-valued flag.
        /// </summary>
        private bool IsMultiValue(string attributeName)
        {
            var schemaProperty =
                ActiveDirectorySchemaProperty.FindByName(schemaConnectionContext, attributeName);
            return !schemaProperty.IsSingleValued;
        }

        private string GetADAttributeType(string attributeName)
        {
            var schemaProperty = ActiveDirectorySchemaProperty.FindByName(schemaConnectionContext, attributeName);
            return schemaProperty.Syntax.ToString();
        }
    }
}
