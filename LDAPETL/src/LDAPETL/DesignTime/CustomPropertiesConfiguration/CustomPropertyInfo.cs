/*
 * Holds a fixed description of one custom property: its name, description, default value, and two
 * flags telling whether the value needs encryption and a comma-delimited string array converter.
 * The constructor sets every value once, and the private setters stop outside code from changing
 * them.
 */
using System;

namespace LDAPETL.DesignTime.CustomPropertiesConfiguration
{
    /// <summary>
    /// Class that holds information about ETL-specific custom properties. 
    /// </summary>
    public class CustomPropertyInfo
    {
        /// <summary>
        /// Stores each argument exactly as given, with no null or range checks.
        /// </summary>
        public CustomPropertyInfo(String propertyName, String propertyDescription,
            object propertyDefaultValue, Boolean isEncryptionRequiredForProperty,
            Boolean isCommaDelimitedToStringArrayTypeConverterRequiredForProperty)
        {
            this.Name = propertyName;
            this.Description = propertyDescription;
            this.DefaultValue = propertyDefaultValue;
            this.IsEncryptionRequired = isEncryptionRequiredForProperty;
            this.IsCommaDelimitedToStringArrayTypeConverterRequired = isCommaDelimitedToStringArrayTypeConverterRequiredForProperty;
        }

        public String Name { get; private set; }

        public String Description { get; private set; }

        public Object DefaultValue { get; private set; }

        public Boolean IsEncryptionRequired { get; private set; }

        public Boolean IsCommaDelimitedToStringArrayTypeConverterRequired { get; private set; }
    }
}
