// Stand-in for the SSIS API (Microsoft.SqlServer.Dts.Pipeline.Wrapper): the component metadata the
// projects call, kept in memory (custom properties, outputs, columns with lineage IDs, fired errors).
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.SqlServer.Dts.Runtime.Wrapper;

namespace Microsoft.SqlServer.Dts.Pipeline.Wrapper
{
    /// <summary>
    /// What a component answers when validated.
    /// </summary>
    public enum DTSValidationStatus
    {
        VS_ISVALID = 0,
        VS_ISBROKEN = 1,
        /// <summary>
        /// SSIS also defines VS_ISCORRUPT (3), which this stub lacks.
        /// </summary>
        VS_NEEDSNEWMETADATA = 2
    }

    /// <summary>
    /// Whether a custom property may be set by a package expression.
    /// </summary>
    public enum DTSCustomPropertyExpressionType
    {
        /// <summary>
        /// CPET_NONE (0) is missing here, so a new CustomProperty's ExpressionType is the unnamed
        /// value 0, which SSIS names CPET_NONE.
        /// </summary>
        CPET_NOTIFY = 1
    }

    public interface IDTSComponentMetaData100
    {
        string Name { get; }
        IDTSCustomPropertyCollection100 CustomPropertyCollection { get; }
        IDTSOutputCollection100 OutputCollection { get; }
        IDTSRuntimeConnectionCollection100 RuntimeConnectionCollection { get; }
        void FireError(int errorCode, string subComponent, string description, string helpFile, int helpContext, out bool pbCancel);
        CManagedComponentWrapper Instantiate();
    }

    public interface IDTSCustomPropertyCollection100 : IEnumerable
    {
        /// <summary>By position (int) or by name (string).</summary>
        IDTSCustomProperty100 this[object index] { get; }
        IDTSCustomProperty100 New();
    }

    public interface IDTSCustomProperty100
    {
        string Name { get; set; }
        string Description { get; set; }
        bool EncryptionRequired { get; set; }
        object Value { get; set; }
        DTSCustomPropertyExpressionType ExpressionType { get; set; }
        /// <summary>Assembly-qualified name of the TypeConverter the designer edits the value with.</summary>
        string TypeConverter { get; set; }
    }

    public interface IDTSOutputCollection100 : IEnumerable
    {
        IDTSOutput100 this[object index] { get; }
        IDTSOutput100 New();
        IDTSOutput100 GetObjectByID(int id);
    }

    public interface IDTSOutput100
    {
        int ID { get; }
        string Name { get; set; }
        /// <summary>Handle of the buffer type the output's rows go into.</summary>
        int Buffer { get; }
        IDTSOutputColumnCollection100 OutputColumnCollection { get; }
    }

    public interface IDTSOutputColumnCollection100 : IEnumerable
    {
        int Count { get; }
        IDTSOutputColumn100 this[object index] { get; }
        IDTSOutputColumn100 New();
        void RemoveAll();
        IDTSOutputColumn100 GetObjectByID(int id);
    }

    public interface IDTSOutputColumn100
    {
        int ID { get; }
        string Name { get; set; }
        int LineageID { get; }
        DataType DataType { get; }
        int Length { get; }
        void SetDataTypeProperties(DataType eDataType, int lLength, int lPrecision, int lScale, int lCodePage);
    }

    public interface IDTSRuntimeConnectionCollection100
    {
        void RemoveAll();
    }

    public interface IDTSBufferManager100
    {
        /// <summary>Index in the buffer of the column with the given lineage ID.</summary>
        int FindColumnByLineageID(int hBufferType, int lineageID);
    }

    /// <summary>
    /// The design-time face of a component instance, as the designer calls it.
    /// </summary>
    public interface CManagedComponentWrapper
    {
        void ProvideComponentProperties();
        DTSValidationStatus Validate();
        void ReinitializeMetaData();
        IDTSCustomProperty100 SetComponentProperty(string propertyName, object vValue);
        void SetOutputColumnDataTypeProperties(int iOutputID, int iOutputColumnID, DataType eDataType, int iLength, int iPrecision, int iScale, int iCodePage);
    }

    /// <summary>
    /// A collection searched by position or by name, throwing like SSIS when nothing matches.
    /// </summary>
    internal class NamedCollection<T> : IEnumerable where T : class
    {
        protected readonly List<T> Items = new List<T>();
        private readonly System.Func<T, string> nameOf;
        private readonly System.Func<T, int> idOf;

        protected NamedCollection(System.Func<T, string> nameOf, System.Func<T, int> idOf)
        {
            this.nameOf = nameOf;
            this.idOf = idOf;
        }

        public int Count { get { return Items.Count; } }

        public T this[object index]
        {
            get
            {
                var found = index is int ? (((int)index >= 0 && (int)index < Items.Count) ? Items[(int)index] : null)
                                         : Items.FirstOrDefault(item => nameOf(item) == (string)index);
                return found ?? throw NotFound();
            }
        }

        public T GetObjectByID(int id)
        {
            return Items.FirstOrDefault(item => idOf(item) == id) ?? throw NotFound();
        }

        public void RemoveAll() { Items.Clear(); }

        public IEnumerator GetEnumerator() { return Items.GetEnumerator(); }

        private static COMException NotFound()
        {
            return new COMException("The object was not found in the collection (0xC0010009).", unchecked((int)0xC0010009));
        }
    }

    internal class CustomProperty : IDTSCustomProperty100
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public bool EncryptionRequired { get; set; }
        public object Value { get; set; }
        public DTSCustomPropertyExpressionType ExpressionType { get; set; }
        public string TypeConverter { get; set; }
    }

    internal class CustomPropertyCollection : NamedCollection<IDTSCustomProperty100>, IDTSCustomPropertyCollection100
    {
        /// <summary>
        /// Every property's ID is 0 in this stub; SSIS gives each custom property an ID of its own.
        /// </summary>
        public CustomPropertyCollection() : base(p => p.Name, p => 0) { }
        public IDTSCustomProperty100 New()
        {
            var property = new CustomProperty();
            Items.Add(property);
            return property;
        }
    }

    internal class OutputColumn : IDTSOutputColumn100
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public int LineageID { get; set; }
        public DataType DataType { get; private set; }
        public int Length { get; private set; }

        /// <summary>
        /// Precision, scale and code page are ignored here; SSIS keeps them in the column's
        /// Precision, Scale and CodePage properties.
        /// </summary>
        public void SetDataTypeProperties(DataType eDataType, int lLength, int lPrecision, int lScale, int lCodePage)
        {
            DataType = eDataType;
            Length = lLength;
        }
    }

    internal class OutputColumnCollection : NamedCollection<IDTSOutputColumn100>, IDTSOutputColumnCollection100
    {
        private readonly ComponentMetaData100 owner;
        public OutputColumnCollection(ComponentMetaData100 owner) : base(c => c.Name, c => c.ID) { this.owner = owner; }
        public IDTSOutputColumn100 New()
        {
            // A new column's lineage ID is its own ID, as in SSIS.
            var id = owner.NextID();
            var column = new OutputColumn { ID = id, LineageID = id };
            Items.Add(column);
            return column;
        }
    }

    internal class Output : IDTSOutput100
    {
        public Output(ComponentMetaData100 owner, int id)
        {
            ID = id;
            OutputColumnCollection = new OutputColumnCollection(owner);
        }

        public int ID { get; private set; }
        public string Name { get; set; }
        /// <summary>Each output has a buffer type of its own, handled by the output's ID.</summary>
        public int Buffer { get { return ID; } }
        public IDTSOutputColumnCollection100 OutputColumnCollection { get; private set; }
    }

    internal class OutputCollection : NamedCollection<IDTSOutput100>, IDTSOutputCollection100
    {
        private readonly ComponentMetaData100 owner;
        public OutputCollection(ComponentMetaData100 owner) : base(o => o.Name, o => o.ID) { this.owner = owner; }
        public IDTSOutput100 New()
        {
            var output = new Output(owner, owner.NextID());
            Items.Add(output);
            return output;
        }
    }

    internal class RuntimeConnectionCollection : NamedCollection<object>, IDTSRuntimeConnectionCollection100
    {
        public RuntimeConnectionCollection() : base(c => null, c => 0) { }
    }

    /// <summary>
    /// A component's metadata in the data flow, bound to one component instance; keeps every error
    /// fired through it in Errors.
    /// </summary>
    public class ComponentMetaData100 : IDTSComponentMetaData100
    {
        private readonly PipelineComponent component;
        private int lastID;

        public ComponentMetaData100(PipelineComponent component, string name)
        {
            this.component = component;
            Name = name;
            CustomPropertyCollection = new CustomPropertyCollection();
            OutputCollection = new OutputCollection(this);
            RuntimeConnectionCollection = new RuntimeConnectionCollection();
            component.ComponentMetaData = this;
        }

        public string Name { get; set; }
        public IDTSCustomPropertyCollection100 CustomPropertyCollection { get; private set; }
        public IDTSOutputCollection100 OutputCollection { get; private set; }
        public IDTSRuntimeConnectionCollection100 RuntimeConnectionCollection { get; private set; }
        /// <summary>Descriptions of the errors fired, in order.</summary>
        public List<string> Errors { get; } = new List<string>();

        public void FireError(int errorCode, string subComponent, string description, string helpFile, int helpContext, out bool pbCancel)
        {
            // The error is only recorded, and cancel is always false in this stub; in SSIS the
            // error goes to the package's event handlers and logs, which set the cancel flag.
            Errors.Add(description);
            pbCancel = false;
        }

        public CManagedComponentWrapper Instantiate()
        {
            return new ManagedComponentWrapper(component);
        }

        internal int NextID() { return ++lastID; }

        internal void RemoveAllOutputsAndCustomProperties()
        {
            CustomPropertyCollection = new CustomPropertyCollection();
            OutputCollection = new OutputCollection(this);
        }
    }

    /// <summary>
    /// Hands each design-time call to the component instance.
    /// </summary>
    internal class ManagedComponentWrapper : CManagedComponentWrapper
    {
        private readonly PipelineComponent component;
        public ManagedComponentWrapper(PipelineComponent component) { this.component = component; }

        public void ProvideComponentProperties() { component.ProvideComponentProperties(); }
        public DTSValidationStatus Validate() { return component.Validate(); }
        public void ReinitializeMetaData() { component.ReinitializeMetaData(); }
        public IDTSCustomProperty100 SetComponentProperty(string propertyName, object vValue) { return component.SetComponentProperty(propertyName, vValue); }

        public void SetOutputColumnDataTypeProperties(int iOutputID, int iOutputColumnID, DataType eDataType, int iLength, int iPrecision, int iScale, int iCodePage)
        {
            component.SetOutputColumnDataTypeProperties(iOutputID, iOutputColumnID, eDataType, iLength, iPrecision, iScale, iCodePage);
        }
    }

    /// <summary>
    /// Finds a column's place in its output's buffer: the buffer holds the output's columns in order.
    /// </summary>
    public class BufferManager100 : IDTSBufferManager100
    {
        private readonly IDTSComponentMetaData100 metaData;
        public BufferManager100(IDTSComponentMetaData100 metaData) { this.metaData = metaData; }

        public int FindColumnByLineageID(int hBufferType, int lineageID)
        {
            var output = metaData.OutputCollection.Cast<IDTSOutput100>().First(o => o.Buffer == hBufferType);
            var columns = output.OutputColumnCollection.Cast<IDTSOutputColumn100>().ToList();
            // The index is the column's position in its output's column list; in SSIS a buffer can
            // also hold columns from other outputs and components, so real indices need not match
            // this.
            var index = columns.FindIndex(c => c.LineageID == lineageID);
            if (index < 0) throw new COMException("No column in the buffer has lineage ID " + lineageID + ".");
            return index;
        }
    }
}
