/*
 * Copies every row of a filled DataTable into an SSIS pipeline buffer. For each row it adds a
 * buffer row, then, for each table column, looks up the buffer index by column name in the
 * supplied map. It writes the value there, or marks the slot null when the cell holds DBNull.
 * Every table column name must be a key in the map, or the dictionary lookup throws
 * KeyNotFoundException.
 */
using System.Collections.Generic;
using System.Data;
using LDAPETL.RunTime;
using Microsoft.SqlServer.Dts.Pipeline;

namespace ActiveDirectoryETL.RunTime
{
    public class PrimeOutputManager
    {
        private readonly DataTable inputDataTable;
        private readonly PipelineBuffer pipelineBuffer;
        private readonly Dictionary<string, RunTimeColumnInfo> runTimeColumnsInfo;

        public PrimeOutputManager(DataTable inputDataTable, PipelineBuffer pipelineBuffer, Dictionary<string, RunTimeColumnInfo> runTimeColumnsInfo)
        {
            this.inputDataTable = inputDataTable;
            this.pipelineBuffer = pipelineBuffer;
            this.runTimeColumnsInfo = runTimeColumnsInfo;
        }

        public void SendResultsIntoBuffer()
        {
            foreach (DataRow dataRow in inputDataTable.Rows)
            {
                // AddRow makes the new row current, so the indexed writes below go into it.
                pipelineBuffer.AddRow();

                foreach (DataColumn dataColumn in inputDataTable.Columns)
                {
                    // DBNull cells are sent through SetNull on the same mapped index rather than
                    // written as values.
                    if (dataRow[dataColumn.ColumnName] != System.DBNull.Value)
                        pipelineBuffer[runTimeColumnsInfo[dataColumn.ColumnName].Index] = dataRow[dataColumn.ColumnName];

                    else
                        pipelineBuffer.SetNull(runTimeColumnsInfo[dataColumn.ColumnName].Index);
                }
            }
        }
    }
}
