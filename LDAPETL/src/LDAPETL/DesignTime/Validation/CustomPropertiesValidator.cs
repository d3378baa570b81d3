using System;
using LDAPETL.DesignTime.CustomPropertiesConfiguration;
using Microsoft.SqlServer.Dts.Runtime.Wrapper;


namespace LDAPETL.DesignTime.Validation
{
    public class CustomPropertiesValidator
    {
        private readonly ILDAPSourceCustomPropertiesManager ldapSourceComponentCustomPropertiesManager;

        public CustomPropertiesValidator(ILDAPSourceCustomPropertiesManager ldapSourceComponentCustomPropertiesManager)
        {
            this.ldapSourceComponentCustomPropertiesManager = ldapSourceComponentCustomPropertiesManager;
        }

        /// <summary>
        /// Runs the mandatory-value checks first, so a missing setting surfaces from its own getter
        /// before the objectGUID check builds the data request again.
        /// </summary>
        public void Validate()
        {
            AreMandatoryValuesSet();
            IsObjectGuidIncludedInAttributesToLoadProperty();
        }

        // the minimum required properties to perform an operation such as test connection, retrieve metadata
        // , and retrieve all data with overridden values
        private void AreMandatoryValuesSet()
        {
            // if any of these throw an exception, we don't want the validation to pass, let it bubble up
            // all of these will be null if the component is improperly initialized
            ldapSourceComponentCustomPropertiesManager.GetLdapConnection();
            ldapSourceComponentCustomPropertiesManager.GetSchemaMetaDiscoverySearchRequest();
            ldapSourceComponentCustomPropertiesManager.GetDataSearchRequest();
        }

        private void IsObjectGuidIncludedInAttributesToLoadProperty()
        {
            // Case-sensitive match on "objectGUID"; a list entry such as "objectguid" fails
            // validation even though the directory treats names case-insensitively.
            if (!ldapSourceComponentCustomPropertiesManager.GetDataSearchRequest().Attributes.Contains("objectGUID"))
            {
                throw new Exception("ObjectGUID was not included in the list of attributes to load.");
            }
        }
    }
}
