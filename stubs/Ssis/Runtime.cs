// Stand-in for the SSIS API (Microsoft.SqlServer.Dts.Runtime): the types the projects name.

namespace Microsoft.SqlServer.Dts.Runtime
{
    /// <summary>
    /// The package's connection managers, handed to a component's editor; the stand-in holds none.
    /// </summary>
    public class Connections
    {
    }

    /// <summary>
    /// The package's variables, handed to a component's editor; the stand-in holds none.
    /// </summary>
    public class Variables
    {
    }
}
