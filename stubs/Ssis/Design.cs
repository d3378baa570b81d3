// Stand-in for the SSIS API (Microsoft.SqlServer.Dts.Pipeline.Design): the editor interface.
using System;
using System.Windows.Forms;
using Microsoft.SqlServer.Dts.Pipeline.Wrapper;
using Microsoft.SqlServer.Dts.Runtime;

namespace Microsoft.SqlServer.Dts.Pipeline.Design
{
    /// <summary>
    /// A component's editor, named by its DtsPipelineComponent UITypeName: the designer calls
    /// Initialize with the component's metadata, then Edit, which answers whether the user saved.
    /// </summary>
    public interface IDtsComponentUI
    {
        void Initialize(IDTSComponentMetaData100 dtsComponentMetadata, IServiceProvider serviceProvider);
        bool Edit(IWin32Window parentWindow, Variables variables, Connections connections);
        void New(IWin32Window parentWindow);
        void Delete(IWin32Window parentWindow);
        void Help(IWin32Window parentWindow);
    }
}
