/*
 * Runs three connectivity checks over the settings held by a CustomPropertiesManager, each handed
 * to ConnectivityValidator: forest access, then domain access, then the LDAP query; the private
 * methods only forward the call.
 */
using ActiveDirectoryETL.DesignTime.CustomPropertiesConfiguration;
using ActiveDirectoryETL.LDAPQueries.ActiveDirectory.Infrastructure;

namespace ActiveDirectoryETL.DesignTime.Validation
{
    internal class ActiveDirectoryConnectionValidator
    {
        private readonly CustomPropertiesManager customPropertiesManager;

        public ActiveDirectoryConnectionValidator(CustomPropertiesManager customPropertiesManager)
        {
            this.customPropertiesManager = customPropertiesManager;
        }

        /// <summary>
        /// Validate returns nothing and drops anything the checks return, so a failed check can
        /// show itself only through a side effect such as an exception, which also stops the checks
        /// after it.
        /// </summary>
        public void Validate()
        {
            IsActiveDirectoryForestAccessible();
            IsActiveDirectoryDomainAccessible();
            IsLDAPQueryCorrect();
        }

        private void IsActiveDirectoryForestAccessible()
        {
            ConnectivityValidator.IsActiveDirectoryForestAccessible(customPropertiesManager);
        }

        private void IsActiveDirectoryDomainAccessible()
        {
            ConnectivityValidator.IsActiveDirectoryDomainAccessible(customPropertiesManager);
        }

        private void IsLDAPQueryCorrect()
        {
            ConnectivityValidator.IsLDAPQueryCorrect(customPropertiesManager);
        }
    }
}
