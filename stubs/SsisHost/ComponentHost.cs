// Stand-in for the SSIS designer and data-flow engine: does their part for one component.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.SqlServer.Dts.Pipeline;
using Microsoft.SqlServer.Dts.Pipeline.Design;
using Microsoft.SqlServer.Dts.Pipeline.Wrapper;
using Microsoft.SqlServer.Dts.Runtime;
using Microsoft.SqlServer.Dts.Runtime.Wrapper;

namespace SsisHost
{
    /// <summary>
    /// Hosts one data-flow component the way SSIS does: adds it (ProvideComponentProperties), sets
    /// its properties as the designer's property grid does, opens its editor, validates it, changes
    /// a column's type, and runs it into a buffer. An exception the component throws is kept in
    /// Errors, next to the errors it fires, as SSIS turns it into an error.
    /// </summary>
    public class ComponentHost
    {
        public const string Usage =
            "usage: SsisHost.exe <component type full name> [Name=Value ...] [--edit] [--set-type Column=DT_XXX[:length]]\n" +
            "  needs the full name of a data-flow component class (a PipelineComponent) in an assembly of the host's folder,\n" +
            "  e.g. SsisLdapSource.SsisLdapSource";

        /// <summary>
        /// Creates the component named by its type's full name (found in the loaded assemblies or
        /// the assemblies of the host's folder), binds it to new metadata and provides its properties.
        /// </summary>
        public ComponentHost(string componentTypeName)
        {
            var type = FindType(componentTypeName);
            if (type == null || !typeof(PipelineComponent).IsAssignableFrom(type))
                throw new ArgumentException("No data-flow component class " + componentTypeName + " in " + HostFolder);
            var attribute = ComponentAttribute(type);
            Component = (PipelineComponent)Activator.CreateInstance(type);
            MetaData = new ComponentMetaData100(Component, attribute != null && attribute.DisplayName != null ? attribute.DisplayName : type.Name);
            DesignTime = MetaData.Instantiate();
            Try(DesignTime.ProvideComponentProperties);
        }

        public PipelineComponent Component { get; private set; }
        public ComponentMetaData100 MetaData { get; private set; }
        /// <summary>The design-time wrapper the designer calls the component through.</summary>
        public CManagedComponentWrapper DesignTime { get; private set; }
        /// <summary>Errors fired by the component and messages of the exceptions it threw, in order.</summary>
        public List<string> Errors { get { return MetaData.Errors; } }
        /// <summary>The last validation's answer; VS_ISBROKEN when Validate threw.</summary>
        public DTSValidationStatus? Status { get; private set; }

        /// <summary>The first answer of the last Validate, before any ReinitializeMetaData.</summary>
        public DTSValidationStatus? FirstStatus { get; private set; }
        /// <summary>One buffer per output, filled by Run.</summary>
        public PipelineBuffer[] Buffers { get; private set; }
        /// <summary>The first output's rows after Run (a null cell is a NULL).</summary>
        public List<object[]> Rows { get { return Buffers == null ? null : Buffers[0].Rows; } }

        /// <summary>
        /// Sets a custom property from text as the property grid does: through the TypeConverter the
        /// property names, else through the converter of its current value's type (int, bool, enum,
        /// string); then hands it to the component (SetComponentProperty).
        /// </summary>
        public void SetProperty(string name, string text)
        {
            Try(() =>
            {
                var property = MetaData.CustomPropertyCollection[name];
                TypeConverter converter = null;
                if (!string.IsNullOrEmpty(property.TypeConverter))
                    converter = (TypeConverter)Activator.CreateInstance(Type.GetType(property.TypeConverter, true));
                else if (property.Value != null)
                    converter = TypeDescriptor.GetConverter(property.Value.GetType());
                var value = converter == null ? text : converter.ConvertFrom(null, CultureInfo.InvariantCulture, text);
                DesignTime.SetComponentProperty(name, value);
            });
        }

        /// <summary>
        /// Opens the component's editor: the IDtsComponentUI class its DtsPipelineComponent
        /// UITypeName names, Initialize, then Edit. Answers what Edit answered (false when it failed).
        /// </summary>
        public bool Edit()
        {
            var edited = false;
            Try(() =>
            {
                var attribute = ComponentAttribute(Component.GetType());
                if (attribute == null || string.IsNullOrEmpty(attribute.UITypeName))
                    throw new InvalidOperationException("The component names no editor (UITypeName).");
                var editor = (IDtsComponentUI)Activator.CreateInstance(Type.GetType(attribute.UITypeName, true));
                editor.Initialize(MetaData, null);
                edited = editor.Edit(null, new Variables(), new Connections());
            });
            return edited;
        }

        /// <summary>
        /// Validates; when the answer is VS_NEEDSNEWMETADATA, reinitializes the metadata and validates again.
        /// </summary>
        public DTSValidationStatus Validate()
        {
            Status = FirstStatus = ValidateOnce();
            if (Status == DTSValidationStatus.VS_NEEDSNEWMETADATA && Try(DesignTime.ReinitializeMetaData))
                Status = ValidateOnce();
            return Status.Value;
        }

        /// <summary>
        /// Changes an output column's data type through the component, as the advanced editor does.
        /// </summary>
        public void SetColumnType(string columnName, DataType dataType, int length)
        {
            Try(() =>
            {
                var output = MetaData.OutputCollection.Cast<IDTSOutput100>()
                    .FirstOrDefault(o => o.OutputColumnCollection.Cast<IDTSOutputColumn100>().Any(c => c.Name == columnName));
                if (output == null) throw new ArgumentException("No output column " + columnName);
                var column = output.OutputColumnCollection[columnName];
                DesignTime.SetOutputColumnDataTypeProperties(output.ID, column.ID, dataType, length, 0, 0, 0);
            });
        }

        /// <summary>
        /// Runs the component as the data-flow engine does, only once it validated as VS_ISVALID with
        /// no error: a buffer per output, PreExecute, PrimeOutput. Answers whether it ran without error.
        /// </summary>
        public bool Run()
        {
            if (Status != DTSValidationStatus.VS_ISVALID || Errors.Count > 0) return false;
            var outputs = MetaData.OutputCollection.Cast<IDTSOutput100>().ToList();
            Buffers = outputs.Select(o => new PipelineBuffer(o)).ToArray();
            Component.BufferManager = new BufferManager100(MetaData);
            return Try(() =>
            {
                Component.PreExecute();
                Component.PrimeOutput(outputs.Count, outputs.Select(o => o.ID).ToArray(), Buffers);
            });
        }

        /// <summary>
        /// The command line: SsisHost.exe type [Name=Value ...] [--edit] [--set-type Column=DT_XXX[:length]].
        /// Prints the properties, the validation status, the errors, the columns and the rows; answers
        /// the exit code (0 when the component ran without error).
        /// </summary>
        public static int RunCommandLine(string[] args, TextWriter output)
        {
            if (args.Length == 0 || args[0].StartsWith("--"))
            {
                output.WriteLine(Usage);
                return 2;
            }
            ComponentHost host;
            try { host = new ComponentHost(args[0]); }
            catch (ArgumentException ex)
            {
                output.WriteLine(ex.Message);
                output.WriteLine(Usage);
                return 2;
            }
            var edit = false;
            var columnTypes = new List<Tuple<string, DataType, int>>();
            for (var i = 1; i < args.Length; i++)
            {
                if (args[i] == "--edit") edit = true;
                else if (args[i] == "--set-type" && i + 1 < args.Length && ParseColumnType(args[++i]) != null) columnTypes.Add(ParseColumnType(args[i]));
                else if (args[i].IndexOf('=') > 0) host.SetProperty(args[i].Substring(0, args[i].IndexOf('=')), args[i].Substring(args[i].IndexOf('=') + 1));
                else
                {
                    output.WriteLine("Unknown argument: " + args[i]);
                    output.WriteLine(Usage);
                    return 2;
                }
            }
            if (edit) output.WriteLine("Editor: " + (host.Edit() ? "saved" : "not saved"));
            output.WriteLine("Properties:");
            foreach (IDTSCustomProperty100 property in host.MetaData.CustomPropertyCollection)
                output.WriteLine("  {0} = {1}", property.Name, property.Value is string[] ? string.Join(",", (string[])property.Value) : Format(property.Value));

            var status = host.Validate();
            if (host.FirstStatus != status) output.WriteLine("Validation: " + host.FirstStatus + ", then ReinitializeMetaData");
            output.WriteLine("Validation: " + status);
            foreach (var columnType in columnTypes) host.SetColumnType(columnType.Item1, columnType.Item2, columnType.Item3);
            var ran = host.Run();
            foreach (var error in host.Errors) output.WriteLine("Error: " + error);
            output.WriteLine("Columns:");
            foreach (IDTSOutput100 o in host.MetaData.OutputCollection)
                foreach (IDTSOutputColumn100 column in o.OutputColumnCollection)
                    output.WriteLine("  {0} {1} {2}", column.Name, column.DataType, column.Length);
            if (host.Rows != null)
            {
                output.WriteLine("Rows: " + host.Rows.Count);
                foreach (var row in host.Rows) output.WriteLine("  " + string.Join("\t", row.Select(Format)));
            }
            return ran ? 0 : 1;
        }

        /// <summary>
        /// A cell as printed: NULL for null, dates as yyyy-MM-dd HH:mm:ss, bytes as hex.
        /// </summary>
        public static string Format(object value)
        {
            if (value == null) return "NULL";
            if (value is DateTime) return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            if (value is byte[]) return BitConverter.ToString((byte[])value).Replace("-", "");
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Column=DT_XXX[:length], or null when it is not that.
        /// </summary>
        private static Tuple<string, DataType, int> ParseColumnType(string text)
        {
            var parts = text.Split('=', ':');
            DataType dataType;
            int length = 0;
            if (parts.Length < 2 || parts.Length > 3 || parts[0].Length == 0 || !parts[1].StartsWith("DT_")
                || !Enum.TryParse(parts[1], out dataType) || (parts.Length == 3 && !int.TryParse(parts[2], out length)))
                return null;
            return Tuple.Create(parts[0], dataType, length);
        }

        private DTSValidationStatus ValidateOnce()
        {
            var status = DTSValidationStatus.VS_ISBROKEN;
            Try(() => status = DesignTime.Validate());
            return status;
        }

        /// <summary>
        /// Runs one step; an exception becomes an error, as SSIS reports it.
        /// </summary>
        private bool Try(Action step)
        {
            try
            {
                step();
                return true;
            }
            catch (Exception ex)
            {
                Errors.Add((ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex).Message);
                return false;
            }
        }

        private static DtsPipelineComponentAttribute ComponentAttribute(Type type)
        {
            return (DtsPipelineComponentAttribute)Attribute.GetCustomAttribute(type, typeof(DtsPipelineComponentAttribute));
        }

        /// <summary>The folder the host and the components it can load were built into.</summary>
        private static string HostFolder
        {
            get { return Path.GetDirectoryName(typeof(ComponentHost).Assembly.Location); }
        }

        private static Type FindType(string fullName)
        {
            var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(fullName)).FirstOrDefault(t => t != null);
            foreach (var path in Directory.GetFiles(HostFolder, "*.dll").Concat(Directory.GetFiles(HostFolder, "*.exe")))
            {
                if (type != null) break;
                try { type = Assembly.LoadFrom(path).GetType(fullName); }
                catch (BadImageFormatException) { }
                catch (FileLoadException) { }
            }
            return type;
        }
    }
}
