/*
 * Maps a .NET type, matched only by its simple Name, to the SSIS data type used for an output
 * column. Any name not listed here falls to DT_WSTR.
 */
using System;
using Microsoft.SqlServer.Dts.Runtime.Wrapper;

namespace SsisLdapSource
{
    public static class DotNetToSSISTypeMapper
    {
        public static DataType SSISTypeEquivalent(Type dotNetType, uint length = 0)
        {
            switch (dotNetType.Name)
            {
                case("Guid"):
                    return DataType.DT_GUID;

                case("SecurityIdentifier"):
                    return DataType.DT_BYTES;

                case("Boolean"):
                    return DataType.DT_BOOL;

                // Byte arrays longer than 8000 become DT_IMAGE. At 8000 or below, or with the
                // default length 0, they stay DT_BYTES.
                case("Byte[]"):
                    if (length > 8000)
                    {
                        return DataType.DT_IMAGE;
                    }
                    return DataType.DT_BYTES;
                    

                case("DateTime"):
                    return DataType.DT_DBTIMESTAMP;

                case("Int32"):
                    return DataType.DT_I4;

                default:
                    return DataType.DT_WSTR;
            }
        }
    }
}
