/*
 * Wraps an SSIS component's metadata so that LDAP connection and search settings can be read and
 * written as typed values instead of raw custom properties. Each getter and setter goes straight
 * to the component's custom property collection under a fixed property name, so nothing is cached
 * here and every write is seen by the next read. The property names do not always match the method
 * names, so a new setting needs both the method and the matching property name. The properties
 * must already exist on the component, and getters cast the stored object to the expected type
 * without any conversion.
 */
using Microsoft.SqlServer.Dts.Pipeline.Wrapper;

namespace LDAPETL.DesignTime.CustomPropertiesConfiguration
{
    public class SSISLdapCustomPropertiesContainer : ILDAPCustomPropertiesContainer
    {
        /// <summary>
        /// Only a reference to the live metadata is kept, so reads and writes affect the component
        /// itself rather than a copy held by this class.
        /// </summary>
        private readonly IDTSComponentMetaData100 componentMetaData;

        public SSISLdapCustomPropertiesContainer(IDTSComponentMetaData100 componentMetaData)
        {
            this.componentMetaData = componentMetaData;
        }

        public string GetHostOrDomainName()
        {
            return (string)componentMetaData.CustomPropertyCollection["HostOrDomainName"].Value;
        }

        public void SetHostOrDomainName(string hostOrDomainName)
        {
            componentMetaData.CustomPropertyCollection["HostOrDomainName"].Value = hostOrDomainName;
        }

        public int GetLDAPHostPortNumber()
        {
            // Unboxes the stored object as int, so a property holding a long, a string such as
            // "389", or null fails here rather than being converted.
            return (int)componentMetaData.CustomPropertyCollection["PortNumber"].Value;
        }

        public void SetLDAPHostPortNumber(int ldapHostPortNumber)
        {
            componentMetaData.CustomPropertyCollection["PortNumber"].Value = ldapHostPortNumber;
        }

        public string GetSchemaNamingContext()
        {
            return (string)componentMetaData.CustomPropertyCollection["SchemaNamingContext"].Value;
        }

        public void SetSchemaNamingContext(string schemaNamingContext)
        {
            componentMetaData.CustomPropertyCollection["SchemaNamingContext"].Value = schemaNamingContext;
        }

        public string GetSearchFilter()
        {
            return (string)componentMetaData.CustomPropertyCollection["SearchFilter"].Value;
        }

        public void SetSearchFilter(string searchFilter)
        {
            componentMetaData.CustomPropertyCollection["SearchFilter"].Value = searchFilter;
        }

        public string GetSearchBaseDN()
        {
            return (string)componentMetaData.CustomPropertyCollection["BaseDN"].Value;
        }

        public void SetSearchBaseDN(string searchBaseDN)
        {
            componentMetaData.CustomPropertyCollection["BaseDN"].Value = searchBaseDN;
        }

        public string GetConnectionAccountName()
        {
            return (string)componentMetaData.CustomPropertyCollection["ConnectionAccountName"].Value;
        }

        public void SetConnectionAccountName(string connectionAccountName)
        {
            componentMetaData.CustomPropertyCollection["ConnectionAccountName"].Value = connectionAccountName;
        }

        public string GetConnectionAccountPassword()
        {
            return (string)componentMetaData.CustomPropertyCollection["ConnectionAccountPassword"].Value;
        }

        public void SetConnectionAccountPassword(string connectionAccountPassword)
        {
            componentMetaData.CustomPropertyCollection["ConnectionAccountPassword"].Value = connectionAccountPassword;
        }

        public bool GetUseProcessSecurityContextFlag()
        {
            // The process-security-context flag is stored under the property named
            // UseTaskSecurityContext, so that name must be kept in step with the name used where
            // the property is created.
            return (bool)componentMetaData.CustomPropertyCollection["UseTaskSecurityContext"].Value;
        }

        public void SetUseProcessSecurityContextFlag(bool useProcessSecurityContextFlag)
        {
            componentMetaData.CustomPropertyCollection["UseTaskSecurityContext"].Value = useProcessSecurityContextFlag;
        }

        public string[] GetAttributesToLoad()
        {
            // The stored value must already be a string array; a comma-separated string would not
            // pass this cast.
            return (string[])componentMetaData.CustomPropertyCollection["AttributesToLoad"].Value;
        }

        public void SetAttributesToLoad(string[] attributesToLoad)
        {
            componentMetaData.CustomPropertyCollection["AttributesToLoad"].Value = attributesToLoad;
        }

        public int GetPageSize()
        {
            return (int)componentMetaData.CustomPropertyCollection["PageSize"].Value;
        }

        public void SetPageSize(int pageSize)
        {
            componentMetaData.CustomPropertyCollection["PageSize"].Value = pageSize;
        }

        public string GetSortOnAttribute()
        {
            return (string)componentMetaData.CustomPropertyCollection["SortOn"].Value;
        }

        public void SetSortOnAttribute(string sortOnAttribute)
        {
            componentMetaData.CustomPropertyCollection["SortOn"].Value = sortOnAttribute;
        }

        public int GetMaxStringAllocationSize()
        {
            // The maximum string allocation size is stored under MaxColumnSpaceAllocation, another
            // case where the property name and the method name differ.
            return (int)componentMetaData.CustomPropertyCollection["MaxColumnSpaceAllocation"].Value;
        }

        public void SetMaxStringAllocationSize(int maxStringAllocationSize)
        {
            componentMetaData.CustomPropertyCollection["MaxColumnSpaceAllocation"].Value = maxStringAllocationSize;
        }
    }
}
