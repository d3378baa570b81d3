/*
 * Prepares, at run time, what is needed to write each output column into the pipeline buffer. The
 * constructor takes the component's first output and builds the attribute maps from the schema
 * discovery request over the manager's connection. GenerateColumnsInfo then pairs every output
 * column with its map, keyed by column name. For each column it records the buffer index found
 * from the lineage ID, whether the attribute is multi-valued, and its syntax. The schema query
 * runs once per instance, in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LDAPETL.DesignTime.CustomPropertiesConfiguration;
using LDAPETL.LDAPToSSISTDataTypeMappings;
using Microsoft.SqlServer.Dts.Pipeline.Wrapper;

namespace LDAPETL.RunTime
{
    public class ColumnManagerRunTime
    {
        private readonly IDTSOutput100 output;
        private readonly IDTSBufferManager100 bufferManager;
        private readonly IEnumerable<LDAPAttributeMetaMap> ldapMetaMaps;


        public ColumnManagerRunTime(IDTSComponentMetaData100 componentMetaData,
                                    IDTSBufferManager100 bufferManager,
                                    ILDAPSourceCustomPropertiesManager customPropertiesManager)
        {
            this.bufferManager = bufferManager;
            output = componentMetaData.OutputCollection[0];
            // Building the maps here means that constructing this class queries the directory; the
            // maximum column space is passed on to the factory.
            ldapMetaMaps =
                new LDAPMetaMapFactory(customPropertiesManager.GetLdapConnection(),
                    customPropertiesManager.GetSchemaMetaDiscoverySearchRequest(),
                    customPropertiesManager.GetMaxColumnSpaceAllocation()).CreateDataMaps();
        }

        public Dictionary<string, RunTimeColumnInfo> GenerateColumnsInfo()
        {
            var columnsInfo = new Dictionary<string, RunTimeColumnInfo>();
            foreach (IDTSOutputColumn100 dtsOutputColumn100 in output.OutputColumnCollection)
            {
               // Dictionary.Add throws on a repeated key, so output column names must be distinct
               // under the default case-sensitive comparer.
               columnsInfo.Add(dtsOutputColumn100.Name, GenerateRunTimeColumnInfo(dtsOutputColumn100));
            }
            return columnsInfo;
        }

        private RunTimeColumnInfo GenerateRunTimeColumnInfo(IDTSOutputColumn100 column)
        {
            // First throws when no attribute map matches the column name, so every output column
            // must correspond to a schema attribute; as in the directory, casing does not matter.
            LDAPAttributeMetaMap ldapAttributeMetaMap = ldapMetaMaps.Where(m => m.LDAPDisplayName.Equals(column.Name, StringComparison.OrdinalIgnoreCase)).First();
            // The index is looked up in the output's buffer by lineage ID, not taken from the
            // column's position in the collection.
            return new RunTimeColumnInfo
            {
                Index = bufferManager.FindColumnByLineageID(output.Buffer, column.LineageID) ,
                Name = column.Name,
                IsMappedToMultiValueADAttribute = ldapAttributeMetaMap.IsMultiValue,
                ActiveDirectoryAttributeMapping = ldapAttributeMetaMap.LDAPSyntax,
            };
        }
    }
}
