// Stand-in for the SSIS designer and data-flow engine: the console host's entry point.
using System;

namespace SsisHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            return ComponentHost.RunCommandLine(args, Console.Out);
        }
    }
}
