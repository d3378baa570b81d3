/*
 * Wraps the component's SSIS custom property collection as typed getters and setters, one pair per
 * fixed property name, and implements ILDAPSourceCustomPropertiesManager over it. Each getter
 * indexes the collection by name and casts the stored object to the expected type, so a value of
 * another type makes the cast throw at call time. Nothing is cached: every read goes back to the
 * metadata, so a value written through a setter is what the next getter returns. The connection
 * and search request builders pass this manager to a new QueryParametersFactory on each call, so
 * they work from the property values current at that moment.
 */
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using ActiveDirectoryETL.LDAPQueries.ActiveDirectory;
using LDAPETL.DesignTime.CustomPropertiesConfiguration;
using Microsoft.SqlServer.Dts.Pipeline.Wrapper;

namespace ActiveDirectoryETL.DesignTime.CustomPropertiesConfiguration
{
    public class CustomPropertiesManager : ILDAPSourceCustomPropertiesManager
    {
        /// <summary>
        /// The only state this class holds; every property value lives in this metadata's
        /// CustomPropertyCollection.
        /// </summary>
        private readonly IDTSComponentMetaData100 componentMetaData;

        public CustomPropertiesManager(IDTSComponentMetaData100 componentMetaData)

        {
            this.componentMetaData = componentMetaData;
        }

        [System.CLSCompliant(false)]
        public string GetForestNamePropertyValue()
        {
            // Casting a null stored value to string yields null rather than throwing, so an unset
            // string property comes back as null; a non-string value makes the cast throw.
            return (string)componentMetaData.CustomPropertyCollection["ForestName"].Value;
        }

        [System.CLSCompliant(false)]
        public void SetForestNamePropertyValue(string forestName)
        {
            componentMetaData.CustomPropertyCollection["ForestName"].Value = forestName;
        }

        [System.CLSCompliant(false)]
        public string GetDomainNamePropertyValue()
        {
            return (string)componentMetaData.CustomPropertyCollection["DomainName"].Value;
        }

        [System.CLSCompliant(false)]
        public void SetDomainNamePropertyValue(string domainName)
        {
            componentMetaData.CustomPropertyCollection["DomainName"].Value = domainName;
        }

        [System.CLSCompliant(false)]
        public string GetBaseDNPropertyValue()
        {
            return (string)componentMetaData.CustomPropertyCollection["BaseDN"].Value;
        }

        [System.CLSCompliant(false)]
        public void SetBaseDNPropertyValue(string baseDN)
        {
            componentMetaData.CustomPropertyCollection["BaseDN"].Value = baseDN;
        }

        [System.CLSCompliant(false)]
        public bool GetUseTaskSecurityContextPropertyValue()
        {
            // Unboxing to bool throws if the stored value is null or not a boolean, unlike the
            // string getters, which pass null through.
            return (bool)componentMetaData.CustomPropertyCollection["UseTaskSecurityContext"].Value;
        }

        [System.CLSCompliant(false)]
        public void SetUseTaskSecurityContextPropertyValue(bool useTaskSecurityContext)
        {
            componentMetaData.CustomPropertyCollection["UseTaskSecurityContext"].Value = useTaskSecurityContext;
        }

        [System.CLSCompliant(false)]
        public string GetConnectionAccountNamePropertyValue()
        {
            return (string)componentMetaData.CustomPropertyCollection["ConnectionAccountName"].Value;
        }

        [System.CLSCompliant(false)]
        public void SetConnectionAccountNamePropertyValue(string connectionAccountName)
        {
            componentMetaData.CustomPropertyCollection["ConnectionAccountName"].Value = connectionAccountName;
        }

        [System.CLSCompliant(false)]
        public string GetConnectionAccountPasswordPropertyValue()
        {
            return (string)componentMetaData.CustomPropertyCollection["ConnectionAccountPassword"].Value;
        }

        [System.CLSCompliant(false)]
        public void SetConnectionAccountPasswordPropertyValue(string password)
        {
            componentMetaData.CustomPropertyCollection["ConnectionAccountPassword"].Value = password;
        }

        [System.CLSCompliant(false)]
        public List<string> GetAttributesToLoadPropertyValue()
        {
            // The stored array is copied into a new list, so changes to the returned list do not
            // reach the property; a null stored value makes the List constructor throw
            // ArgumentNullException.
            return new List<string>((string[])componentMetaData.CustomPropertyCollection["AttributesToLoad"].Value);
        }

        [System.CLSCompliant(false)]
        public void SetAttributesToLoadPropertyValue(string[] attributesToLoad)
        {
            componentMetaData.CustomPropertyCollection["AttributesToLoad"].Value = attributesToLoad;
        }

        [System.CLSCompliant(false)]
        public string GetSearchFilterPropertyValue()
        {
            return (string)componentMetaData.CustomPropertyCollection["SearchFilter"].Value;
        }

        [System.CLSCompliant(false)]
        public void SetSearchFilterPropertyValue(string searchFilter)
        {
            componentMetaData.CustomPropertyCollection["SearchFilter"].Value = searchFilter;
        }

        [System.CLSCompliant(false)]
        public int GetPageSizePropertyValue()
        {
            // The stored value must be a boxed int, which the setter below ensures by parsing its
            // text before storing it.
            return (int)componentMetaData.CustomPropertyCollection["PageSize"].Value;
        }

        [System.CLSCompliant(false)]
        public void SetPageSizePropertyValue(string pageSize)
        {
            // Takes text but stores an int to match the getter's cast. For example, "500" is
            // stored as 500, while text that is not a whole number makes int.Parse throw
            // FormatException before anything is written.
            componentMetaData.CustomPropertyCollection["PageSize"].Value = int.Parse(pageSize);
        }

        [System.CLSCompliant(false)]
        public string GetSortOnPropertyValue()
        {
            return (string)componentMetaData.CustomPropertyCollection["SortOn"].Value;
        }

        [System.CLSCompliant(false)]
        public void SetSortOnPropertyValue(string sortOn)
        {
            componentMetaData.CustomPropertyCollection["SortOn"].Value = sortOn;
        }

        [System.CLSCompliant(false)]
        public int GetMaxColumnSpaceAllocationPropertyValue()
        {
            // Unboxes to int, so the value must have been stored as an int, as the matching setter
            // does.
            return (int)componentMetaData.CustomPropertyCollection["MaxColumnSpaceAllocation"].Value;
        }

        [System.CLSCompliant(false)]
        public void SetMaxColumnSpaceAllocationPropertyValue(string maxColumnSpaceAllocationProperty)
        {
            // Parsed the same way as PageSize; ColumnManagerDesignTime reads this value and passes
            // it to its attribute factory.
            componentMetaData.CustomPropertyCollection["MaxColumnSpaceAllocation"].Value = int.Parse(maxColumnSpaceAllocationProperty);
        }

        /// <summary>
        /// A new connection to the domain on each call, not yet bound.
        /// </summary>
        public LdapConnection GetLdapConnection()
        {
            // Built from the data query parameters, the same source GetDataSearchRequest uses, so
            // connection and data request follow one set of property names.
            return new QueryParametersFactory(this).GetDataQueryParameters().BuildLdapConnection();
        }

        /// <summary>
        /// Reads the schema naming context from the forest on each call.
        /// </summary>
        public SearchRequest GetSchemaMetaDiscoverySearchRequest()
        {
            // The attribute list and page size are read from the properties at the moment of the
            // call and handed to the schema request builder.
            return new QueryParametersFactory(this).GetSchemaQueryParameters()
                .BuildSchemaSearchRequest(GetAttributesToLoadPropertyValue(), GetPageSizePropertyValue());
        }

        public SearchRequest GetDataSearchRequest()
        {
            // A new factory is built per call, so property changes made between calls are picked
            // up.
            return new QueryParametersFactory(this).GetDataQueryParameters().BuildSearchRequest();
        }

        public int GetMaxColumnSpaceAllocation()
        {
            // Returns the same value as GetMaxColumnSpaceAllocationPropertyValue, so the same int
            // cast rule applies.
            return GetMaxColumnSpaceAllocationPropertyValue();
        }
    }
}
