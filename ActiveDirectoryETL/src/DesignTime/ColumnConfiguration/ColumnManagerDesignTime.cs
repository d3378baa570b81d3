/*
 * Builds and refreshes the columns of the component's first SSIS output from Active Directory
 * schema information. The constructor reads the attribute list and the max column space allocation
 * from the custom properties. It also builds a directory context from the schema query parameters
 * and hands it, with the allocation, to an attribute factory. Both public methods walk the same
 * attribute list in order and ask the factory for each attribute's SSIS type and length. One adds
 * new columns; the other updates columns that already exist under each listed name.
 */
using System.Collections.Generic;
using ActiveDirectoryETL.DesignTime.CustomPropertiesConfiguration;
using ActiveDirectoryETL.LDAPAttributes.ActiveDirectory;
using ActiveDirectoryETL.LDAPQueries.ActiveDirectory;
using Microsoft.SqlServer.Dts.Pipeline.Wrapper;

namespace ActiveDirectoryETL.DesignTime.ColumnConfiguration
{
    public class ColumnManagerDesignTime
    {
        /// <summary>
        /// Precision, scale and codepage are passed as zero for every column, so only the type and
        /// length come from the attribute factory.
        /// </summary>
        private const int Precision = 0;
        private const int Scale = 0;
        private const int Codepage = 0;
        private readonly int maxColumnSpaceAllocationPropertyValue;
        private readonly ActiveDirectoryAttributeFactory activeDirectoryAttributeFactory;
        private readonly IDTSComponentMetaData100 activeDirectoryDataFlowSourceDesignTimeNative;
        /// <summary>
        /// The empty list set here is replaced in the constructor by the list read from the
        /// AttributesToLoad property.
        /// </summary>
        private readonly List<string> attributesToLoad = new List<string>();

        public ColumnManagerDesignTime(IDTSComponentMetaData100 activeDirectoryDataFlowSourceDesignTimeNative, CustomPropertiesManager customPropertiesManager)
        {
            this.activeDirectoryDataFlowSourceDesignTimeNative = activeDirectoryDataFlowSourceDesignTimeNative;
            maxColumnSpaceAllocationPropertyValue = customPropertiesManager.GetMaxColumnSpaceAllocationPropertyValue();
            var directoryContext = new QueryParametersFactory(customPropertiesManager).GetSchemaQueryParameters().BuildDirectoryContext();
            attributesToLoad = customPropertiesManager.GetAttributesToLoadPropertyValue();

            activeDirectoryAttributeFactory = new ActiveDirectoryAttributeFactory(directoryContext, maxColumnSpaceAllocationPropertyValue);
        }

        [System.CLSCompliant(false)]
        public void CreateOutputColumnsBasedOnActiveDirectorySchema()
        {
            foreach (string attributeToLoad in attributesToLoad)
            {
                var activeDirectoryAttribute = activeDirectoryAttributeFactory.CreateAttribute(attributeToLoad);
                // New() adds a column on each call, so running this twice over the same list adds
                // a second set of columns instead of replacing the first.
                IDTSOutputColumn100 outputColumn = activeDirectoryDataFlowSourceDesignTimeNative.OutputCollection[0].OutputColumnCollection.New();
                outputColumn.Name = activeDirectoryAttribute.Name;
                outputColumn.SetDataTypeProperties(activeDirectoryAttribute.SSISTypeEquivalent, activeDirectoryAttribute.MaxLength, Precision, Scale, Codepage);
            }
        }

        public void ResetColumnPropertiesBasedOnActiveDirectorySchema()
        {
            foreach (string attributeToLoad in attributesToLoad)
            {
                var activeDirectoryAttribute = activeDirectoryAttributeFactory.CreateAttribute(attributeToLoad);
                // Columns are found by the attribute string from the list, so each must already
                // exist under that name, as CreateOutputColumnsBasedOnActiveDirectorySchema
                // creates them.
                activeDirectoryDataFlowSourceDesignTimeNative.OutputCollection[0].OutputColumnCollection[attributeToLoad].SetDataTypeProperties(
                    activeDirectoryAttribute.SSISTypeEquivalent, activeDirectoryAttribute.MaxLength, Precision, Scale, Codepage);
            }
        }
    }
}
