// Stand-in for the SSIS API (Microsoft.SqlServer.Dts.Runtime.Wrapper): the members the projects call.

namespace Microsoft.SqlServer.Dts.Runtime.Wrapper
{
    /// <summary>
    /// Data types of data-flow columns, with SSIS's values; only the members the projects name.
    /// </summary>
    public enum DataType
    {
        DT_I4 = 3,
        DT_BOOL = 11,
        DT_I8 = 20,
        DT_GUID = 72,
        DT_BYTES = 128,
        DT_STR = 129,
        DT_WSTR = 130,
        DT_DBTIMESTAMP = 135,
        DT_IMAGE = 301,
        DT_TEXT = 302,
        DT_NTEXT = 303
    }
}
