using System;

namespace SsisLdapSource.InstantiationTime
{
  /// <summary>
  /// Holds one custom property's settings. The setters are private, so the values are fixed once
  /// the constructor has run.
  /// </summary>
  public class CustomPropertyInfo
  {
    /// <summary>
    /// No argument is checked, so a null name, description or default value is stored as given.
    /// </summary>
    public CustomPropertyInfo(string propertyName, string propertyDescription, object propertyDefaultValue, bool isEncryptionRequiredForProperty, bool isCommaDelimitedToStringArrayTypeConverterRequiredForProperty)
    {
      Name                  = propertyName;
      Description           = propertyDescription;
      // Typed as object, so the default keeps whatever runtime type the caller passes.
      DefaultValue          = propertyDefaultValue;
      IsEncryptionRequired  = isEncryptionRequiredForProperty;
      IsCommaDelimitedToStringArrayTypeConverterRequired  = isCommaDelimitedToStringArrayTypeConverterRequiredForProperty;
    }
    /// <summary>
    /// Name of the custom property
    /// </summary>
    public string Name        { get; private set; }
    /// <summary>
    /// Description of the custom property
    /// </summary>
    public string Description { get; private set; }
    /// <summary>
    /// Default value of the custom property
    /// </summary>
    public object DefaultValue{ get; private set; }
    /// <summary>
    /// Identifies that property should be encrypted on Package Save
    /// </summary>
    public Boolean IsEncryptionRequired { get; private set; }
    /// <summary>
    /// Identifies if the Comma Delimited String To String Array Type Converter should be applied
    /// </summary>
    public bool IsCommaDelimitedToStringArrayTypeConverterRequired { get; private set; }
  }
}
