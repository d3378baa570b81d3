/*
 * Adds the component's custom properties to SSIS component metadata, creating one new entry in its
 * custom property collection for each CustomPropertyInfo. The list comes either from
 * CustomProperties or from the caller. AddCustomProperties walks that list and copies each item's
 * name, description, encryption flag and default value onto a new property, attaching a type
 * converter where the item asks for one. The collection is not checked for existing names here, so
 * a second call creates another entry per item.
 */
using System;
using System.Collections.Generic;
using Microsoft.SqlServer.Dts.Pipeline.Wrapper;
using LDAPETL.TypeConverters;


namespace LDAPETL.DesignTime.CustomPropertiesConfiguration
{
    public class CustomPropertiesFactory
    {
        private readonly IDTSComponentMetaData100 componentMetaData;
        private readonly IEnumerable<CustomPropertyInfo> customProperties;

        public CustomPropertiesFactory(IDTSComponentMetaData100 componentMetaData)
        {
            this.componentMetaData = componentMetaData;
            // The declared list is read once, at construction; AddCustomProperties later
            // enumerates whatever this returned.
            customProperties = new CustomProperties().GetCustomProperties;
        }

        /// <summary>
        /// Creates the given properties instead of the declared list.
        /// </summary>
        public CustomPropertiesFactory(IDTSComponentMetaData100 componentMetaData, IEnumerable<CustomPropertyInfo> customProperties)
        {
            this.componentMetaData = componentMetaData;
            this.customProperties = customProperties;
        }

        [CLSCompliant(false)]
        public void AddCustomProperties()
        {
            // Properties are created in the list's order; an empty list adds nothing.
            foreach (CustomPropertyInfo customPropertyInfo in customProperties)
            {
                CreateComponentCustomProperty(customPropertyInfo);
            }
        }

        private void CreateComponentCustomProperty( CustomPropertyInfo propertyInfo)
        {
            IDTSCustomProperty100 newProperty = componentMetaData.CustomPropertyCollection.New();
            newProperty.Name = propertyInfo.Name;
            newProperty.Description = propertyInfo.Description;
            newProperty.EncryptionRequired = propertyInfo.IsEncryptionRequired;
            newProperty.Value = propertyInfo.DefaultValue;
            // CPET_NOTIFY lets the value be set by expressions.
            newProperty.ExpressionType = DTSCustomPropertyExpressionType.CPET_NOTIFY;
            // The converter is stored as an assembly-qualified type name, so it can be resolved by
            // name from this assembly; properties without the flag keep the default converter.
            if (propertyInfo.IsCommaDelimitedToStringArrayTypeConverterRequired)
            {
                newProperty.TypeConverter = typeof(CommaDelimitedToStringArrayTypeConverter).AssemblyQualifiedName;
            }
        }
    }
}
