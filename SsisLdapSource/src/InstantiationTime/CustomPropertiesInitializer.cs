/*
 * Adds the LDAP source's custom properties to an SSIS component's metadata, copying each
 * property's name, description, encryption flag and default value into a new metadata entry. The
 * property set is built in the constructor, so its default-value lookups run when the initializer
 * is created. AddCustomProperties then appends one entry per property, in list order.
 */
using System.Collections.Generic;
using Microsoft.SqlServer.Dts.Pipeline.Wrapper;

namespace SsisLdapSource.InstantiationTime
{
    
    public class CustomPropertiesInitializer
    {
        private readonly IDTSComponentMetaData100 componentMetaData;
        private readonly IEnumerable<CustomPropertyInfo> customProperties;

        public CustomPropertiesInitializer(IDTSComponentMetaData100 componentMetaData)
        {
            this.componentMetaData = componentMetaData;
            this.customProperties = new CustomProperties().GetCustomProperties;
        }

        /// <summary>
        /// Each call appends a fresh entry for every property without looking for existing ones.
        /// </summary>
        public void AddCustomProperties()
        {
            foreach (var propertyInfo in customProperties)
            {
                CreateComponentCustomProperty(propertyInfo);
            }
        }

        private void CreateComponentCustomProperty(CustomPropertyInfo propertyInfo)
        {
            IDTSCustomProperty100 customProperty = componentMetaData.CustomPropertyCollection.New();
            customProperty.Name = propertyInfo.Name;
            customProperty.Description = propertyInfo.Description;
            customProperty.EncryptionRequired = propertyInfo.IsEncryptionRequired;
            customProperty.Value = propertyInfo.DefaultValue;
            // Lets the property's value be set from package expressions.
            customProperty.ExpressionType = DTSCustomPropertyExpressionType.CPET_NOTIFY;
            if (propertyInfo.IsCommaDelimitedToStringArrayTypeConverterRequired)
            {
                customProperty.TypeConverter = typeof(CommaDelimitedToStringArrayTypeConverter).AssemblyQualifiedName;
            }
        }
    }
}
