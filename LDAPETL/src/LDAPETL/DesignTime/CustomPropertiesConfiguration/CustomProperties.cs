/*
 * Builds the fixed set of custom properties that the component exposes, each a CustomPropertyInfo
 * holding a name, a description, a default value, an encryption flag and a list flag. Three
 * defaults come from CustomPropertiesDefaultValueFactory while an instance is being created: the
 * machine's domain name, and the schema and default naming contexts read from the RootDSE over
 * that domain. The other defaults are constants. The constructor gathers the fields into one list
 * in a fixed order, and GetCustomProperties hands back that same list on every read.
 */
using System.Collections.Generic;
using LDAPETL.TypeConverters;

namespace LDAPETL.DesignTime.CustomPropertiesConfiguration
{
    /// <summary>
    /// Declares every custom property of the component with its description, default, encryption
    /// flag and whether it takes a comma-separated list.
    /// </summary>
    public class CustomProperties
    {
        /// <summary>
        /// Filled once by the constructor and never changed afterwards, so every read of
        /// GetCustomProperties sees the same twelve entries.
        /// </summary>
        private readonly List<CustomPropertyInfo> customProperties;
        /// <summary>
        /// The default is read from the directory when the object is created, so constructing this
        /// class may contact the machine's domain.
        /// </summary>
        private readonly CustomPropertyInfo schemaNamingContex = new CustomPropertyInfo(
                                                                            "SchemaNamingContext",
                                                                            @"Specify schema naming context (ex. CN=Schema,CN=Configuration,DC=fabrikam,Dc=com",
                                                                            CustomPropertiesDefaultValueFactory.GetSchemaNamingContext(),
                                                                            false,
                                                                            false);
   
        /// <summary>
        /// The factory's static constructor fills DomainName on first use. If the network lookup
        /// fails, it leaves an empty string, and then the naming-context defaults in this class are
        /// empty too rather than failing.
        /// </summary>
        private readonly CustomPropertyInfo hostOrDomainNameProperty = new CustomPropertyInfo(
                                                                                "HostOrDomainName",
                                                                                "Specify name of an LDAP Host or Domain",
                                                                                CustomPropertiesDefaultValueFactory.DomainName,  //Machines AD DomainName as a Default Value
                                                                                false,
                                                                                false);
   
        /// <summary>
        /// 389 is the standard LDAP port. The value is stored as an integer here, unlike the string
        /// and boolean defaults around it.
        /// </summary>
        private readonly CustomPropertyInfo portNumberProperty = new CustomPropertyInfo(
                                                                    "PortNumber",
                                                                    "Specify port number on which LDAP server is listening",
                                                                    389,
                                                                    false,
                                                                    false);
   
        /// <summary>
        /// A second call into the factory opens its own connection and reads DefaultNamingContext
        /// from the RootDSE. Each new CustomProperties therefore makes two separate directory round
        /// trips when a domain name is known: one here and one for the schema naming context.
        /// </summary>
        private readonly CustomPropertyInfo baseDNProperty = new CustomPropertyInfo(
                                                                "BaseDN",
                                                                "Specify Base of the LDAP Search, (ex. cn=Users,ou=fabrikam,dc=com)",
                                                                CustomPropertiesDefaultValueFactory.GetBaseDN(),
                                                                false,
                                                                false);
   
        /// <summary>
        /// Defaults to true, so a freshly added component needs no account name or password.
        /// </summary>
        private readonly CustomPropertyInfo useTaskSecurityContextProperty = new CustomPropertyInfo(
                                                                        "UseTaskSecurityContext",
                                                                        "Specify whether the component should utilize the security context of the task",
                                                                        true,
                                                                        false,
                                                                        false);
   
        /// <summary>
        /// Left empty by default; paired with the password property below.
        /// </summary>
        private readonly CustomPropertyInfo connectionAccountNameProperty = new CustomPropertyInfo(
                                                                    "ConnectionAccountName",
                                                                    "Specify Active Directory Connection Account",
                                                                    string.Empty,
                                                                    false,
                                                                    false);
   
        /// <summary>
        /// The fourth argument is the encryption flag, so only this property's value is stored
        /// encrypted in the package.
        /// </summary>
        private readonly CustomPropertyInfo connectionAccountPasswordProperty = new CustomPropertyInfo(
                                                                    "ConnectionAccountPassword",
                                                                    "Specify password for the connection account",
                                                                    string.Empty,
                                                                    true,
                                                                    false);
   
        /// <summary>
        /// In LDAP filter syntax this matches entries whose objectClass is user or group and
        /// excludes any entry whose objectClass is computer.
        /// </summary>
        private readonly CustomPropertyInfo searchFilterProperty = new CustomPropertyInfo(
                                                                            "SearchFilter",
                                                                            "Specify LDAP Search Filter",
                                                                            @"(&(!(objectClass=computer))(|(objectClass=user)(objectClass=group)))",
                                                                            false,
                                                                            false);
   
        /// <summary>
        /// The fifth argument is true only here, marking this as the one property that takes a
        /// comma-separated list; its default is therefore a string array, not a single string.
        /// These names are what a paged search adds to its requested attributes. "member" is
        /// multi-valued in the directory schema, so when results are flattened, each of its values
        /// becomes its own row carrying the primary key.
        /// </summary>
        private readonly CustomPropertyInfo attributesToLoadProperty = new CustomPropertyInfo(
                                                                                "AttributesToLoad",
                                                                                "Specify AD attributes to load, use ',' to " +
                                                                                "provide multiple attributes. Note: objectSID is mandatory attribute",
                                                                                new[]
                                                                                    {
                                                                                        "distinguishedName", "objectCategory",
                                                                                        "objectGUID",
                                                                                        "sAMAccountName", "displayName", "member"
                                                                                    },
                                                                                false,
                                                                                true);
   
        /// <summary>
        /// PagedSearchRequest throws for a page size below 1, so this default of 1000 is valid
        /// there and any edited value must stay positive.
        /// </summary>
        private readonly CustomPropertyInfo pageSizeProperty = new CustomPropertyInfo(
                                                                        "PageSize",
                                                                        "Specify Active Directory Query Page size",
                                                                        1000,
                                                                        false,
                                                                        false);
   
        /// <summary>
        /// The default sort attribute, objectGUID, is also in the default attribute list above.
        /// </summary>
        private readonly CustomPropertyInfo sortOnProperty = new CustomPropertyInfo(
                                                                    "SortOn",
                                                                    "Specify LDAP Query Sort On Attribute",
                                                                    "objectGUID",
                                                                    false,
                                                                    false);

        /// <summary>
        /// Read back through GetMaxColumnSpaceAllocation as the width limit for string columns
        /// built from directory values.
        /// </summary>
        private readonly CustomPropertyInfo maxColumnSpaceAllocationProperty = new CustomPropertyInfo(
                                                                   "MaxColumnSpaceAllocation",
                                                                   "Specify the maximum space SSIS will allocate to columns to hold string values coming from AD",
                                                                   300,
                                                                   false,
                                                                   false);


        /// <summary>
        /// Field initializers run before this body in declaration order, so by the time the list is
        /// built every default, including the directory lookups, has already been computed.
        /// </summary>
        public CustomProperties()
        {       
            // The order here is the order in which the properties are created on the component.
            customProperties = new List<CustomPropertyInfo>
                                               {
                                                   schemaNamingContex,
                                                   hostOrDomainNameProperty,
                                                   portNumberProperty,
                                                   baseDNProperty,
                                                   useTaskSecurityContextProperty,
                                                   connectionAccountNameProperty,
                                                   connectionAccountPasswordProperty,
                                                   searchFilterProperty,
                                                   attributesToLoadProperty,
                                                   pageSizeProperty,
                                                   sortOnProperty,
                                                   maxColumnSpaceAllocationProperty
                                               };
        }

        /// <summary>
        /// Returns the list held by the instance rather than a copy. Enumeration follows the
        /// constructor's order, which starts with SchemaNamingContext and ends with
        /// MaxColumnSpaceAllocation.
        /// </summary>
        public IEnumerable<CustomPropertyInfo> GetCustomProperties 
        {
            get { return customProperties; }   
        }  
    }
}
