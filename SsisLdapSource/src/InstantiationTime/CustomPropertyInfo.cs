/*
 * Carries the description of one custom property from the fixed list to the initializer that
 * creates it on the component.
 */
namespace SsisLdapSource.InstantiationTime
{
    public class CustomPropertyInfo
    {
        /// <summary>
        /// Stores the values as given, and since only this constructor uses the private setters, an
        /// instance never changes afterward.
        /// </summary>
        public CustomPropertyInfo(string propertyName, string propertyDescription, object propertyDefaultValue,
            bool isEncryptionRequiredForProperty, bool isCommaDelimitedToStringArrayTypeConverterRequiredForProperty)
        {
            Name = propertyName;
            Description = propertyDescription;
            DefaultValue = propertyDefaultValue;
            IsEncryptionRequired = isEncryptionRequiredForProperty;
            IsCommaDelimitedToStringArrayTypeConverterRequired = isCommaDelimitedToStringArrayTypeConverterRequiredForProperty;
        }

        public string Name { get; private set; }
        public string Description { get; private set; }
        public object DefaultValue { get; private set; }
        public bool IsEncryptionRequired { get; private set; }
        public bool IsCommaDelimitedToStringArrayTypeConverterRequired { get; private set; }
    }
}
