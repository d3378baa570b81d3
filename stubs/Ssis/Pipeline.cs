// Stand-in for the SSIS API (Microsoft.SqlServer.Dts.Pipeline): the component base class, its
// attribute and the data-flow buffer, as the projects call them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.SqlServer.Dts.Pipeline.Wrapper;
using Microsoft.SqlServer.Dts.Runtime.Wrapper;

namespace Microsoft.SqlServer.Dts.Pipeline
{
    public enum ComponentType
    {
        SourceAdapter = 2
    }

    /// <summary>
    /// Marks a data-flow component class: the name the designer shows, its kind, and its editor
    /// (UITypeName: the assembly-qualified name of an IDtsComponentUI class).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class DtsPipelineComponentAttribute : Attribute
    {
        public string DisplayName { get; set; }
        public ComponentType ComponentType { get; set; }
        public string UITypeName { get; set; }
    }

    /// <summary>
    /// Base class of managed data-flow components; the designer and the data-flow engine call its
    /// virtual members.
    /// </summary>
    public class PipelineComponent
    {
        /// <summary>Set when the component is bound to its metadata (ComponentMetaData100).</summary>
        public IDTSComponentMetaData100 ComponentMetaData { get; set; }

        /// <summary>Set by the data-flow engine before PreExecute.</summary>
        public IDTSBufferManager100 BufferManager { get; set; }

        public virtual void ProvideComponentProperties()
        {
        }

        public virtual DTSValidationStatus Validate()
        {
            return DTSValidationStatus.VS_ISVALID;
        }

        public virtual void ReinitializeMetaData()
        {
        }

        public virtual IDTSCustomProperty100 SetComponentProperty(string propertyName, object propertyValue)
        {
            var property = ComponentMetaData.CustomPropertyCollection[propertyName];
            property.Value = propertyValue;
            return property;
        }

        /// <summary>
        /// Refuses, as SSIS does: a component that lets users change its output column types overrides this.
        /// </summary>
        public virtual void SetOutputColumnDataTypeProperties(int outputID, int outputColumnID, DataType dataType, int length, int precision, int scale, int codePage)
        {
            throw new COMException("The component does not allow setting output column data type properties.");
        }

        public virtual void PreExecute()
        {
        }

        public virtual void PrimeOutput(int outputs, int[] outputIDs, PipelineBuffer[] buffers)
        {
        }

        public void RemoveAllInputsOutputsAndCustomProperties()
        {
            ((ComponentMetaData100)ComponentMetaData).RemoveAllOutputsAndCustomProperties();
        }
    }

    /// <summary>
    /// Rows going out of one output: one cell per output column, in the output's column order,
    /// each value converted to its column's type as SSIS stores it.
    /// </summary>
    public class PipelineBuffer
    {
        private readonly DataType[] types;
        private readonly int[] lengths;

        public PipelineBuffer(IDTSOutput100 output)
        {
            var columns = output.OutputColumnCollection.Cast<IDTSOutputColumn100>().ToList();
            types = columns.Select(c => c.DataType).ToArray();
            lengths = columns.Select(c => c.Length).ToArray();
        }

        /// <summary>Every row added; a null cell is a NULL.</summary>
        public List<object[]> Rows { get; } = new List<object[]>();
        public bool EndOfRowset { get; private set; }

        private object[] CurrentRow
        {
            get
            {
                if (Rows.Count == 0) throw new InvalidOperationException("No row was added to the buffer.");
                return Rows[Rows.Count - 1];
            }
        }

        public void AddRow()
        {
            if (EndOfRowset) throw new InvalidOperationException("The buffer's end of rowset was already set.");
            Rows.Add(new object[types.Length]);
        }

        public object this[int columnIndex]
        {
            set { CurrentRow[columnIndex] = value == null ? null : Convert(columnIndex, value); }
        }

        public void SetNull(int columnIndex) { CurrentRow[columnIndex] = null; }

        public void SetEndOfRowset() { EndOfRowset = true; }

        private object Convert(int columnIndex, object value)
        {
            var type = types[columnIndex];
            var length = lengths[columnIndex];
            switch (type)
            {
                case DataType.DT_WSTR:
                case DataType.DT_STR:
                    var text = System.Convert.ToString(value);
                    if (text.Length > length) throw new DoesNotFitBufferException(columnIndex, length);
                    return text;
                case DataType.DT_TEXT:
                case DataType.DT_NTEXT:
                    return System.Convert.ToString(value);
                case DataType.DT_BYTES:
                case DataType.DT_IMAGE:
                    var bytes = (byte[])value;
                    if (type == DataType.DT_BYTES && length > 0 && bytes.Length > length) throw new DoesNotFitBufferException(columnIndex, length);
                    return bytes;
                case DataType.DT_GUID:
                    return (Guid)value;
                case DataType.DT_BOOL:
                    return System.Convert.ToBoolean(value);
                case DataType.DT_I4:
                    return System.Convert.ToInt32(value);
                case DataType.DT_I8:
                    return System.Convert.ToInt64(value);
                case DataType.DT_DBTIMESTAMP:
                    return System.Convert.ToDateTime(value);
                default:
                    return value;
            }
        }
    }

    /// <summary>
    /// Thrown when a value is longer than its buffer column.
    /// </summary>
    public class DoesNotFitBufferException : Exception
    {
        public DoesNotFitBufferException(int columnIndex, int length)
            : base(string.Format("The value is too large to fit in the column data area of the buffer (column {0}, length {1}).", columnIndex, length))
        {
        }
    }
}
