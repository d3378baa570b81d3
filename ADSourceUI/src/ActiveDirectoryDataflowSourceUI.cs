using System;
using System.Windows.Forms;
using Microsoft.SqlServer.Dts.Pipeline.Design;
using Microsoft.SqlServer.Dts.Pipeline.Wrapper;
using Microsoft.SqlServer.Dts.Runtime;

namespace ADSourceUI
{
    /// <summary>
    /// The editor the designer opens through the component's UITypeName: it keeps the component's
    /// metadata and shows ActiveDirectoryDataflowSourceUIForm over the designer's window.
    /// </summary>
    public class ActiveDirectoryDataflowSourceUI : IDtsComponentUI
    {
        private IDTSComponentMetaData100 componentMetaData;

        public void Initialize(IDTSComponentMetaData100 dtsComponentMetadata, IServiceProvider serviceProvider)
        {
            componentMetaData = dtsComponentMetadata;
        }

        /// <summary>
        /// True when the user left the form with Save and Exit.
        /// </summary>
        public bool Edit(IWin32Window parentWindow, Variables variables, Connections connections)
        {
            using (var form = new ActiveDirectoryDataflowSourceUIForm(connections, variables, componentMetaData))
            {
                return form.ShowDialog(parentWindow) == DialogResult.OK;
            }
        }

        public void New(IWin32Window parentWindow)
        {
        }

        public void Delete(IWin32Window parentWindow)
        {
        }

        public void Help(IWin32Window parentWindow)
        {
        }
    }
}
