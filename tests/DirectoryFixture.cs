using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Starts the directory stand-in (stubs/directory/start.sh) on a free port of 127.0.0.1 with a fresh copy
    /// of its sample data, and stops it (removing its state folder) on Dispose.
    /// </summary>
    public class DirectoryFixture : IDisposable
    {
        private readonly string stateDirectory;

        public DirectoryFixture()
        {
            // Binding port 0 lets the system choose a free port, which is read back and released
            // before start.sh binds it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint) listener.LocalEndpoint).Port;
            listener.Stop();
            // Naming the folder after the port keeps fixtures on different ports apart, e.g. port
            // 40123 gives ssis-ldap-directory-40123 in the temp folder.
            stateDirectory = Path.Combine(Path.GetTempPath(), "ssis-ldap-directory-" + Port);
            var output = Run("start.sh", Port + " " + stateDirectory);
            // Success is judged only by the script printing the ldap URL for this port; anything
            // else, including stderr, goes into the exception.
            if (!output.Contains("ldap://127.0.0.1:" + Port))
                throw new InvalidOperationException("The directory stand-in did not start: " + output);
        }

        public string Host { get; } = "127.0.0.1";
        public int Port { get; }
        public string BaseDN { get; } = "DC=example,DC=com";
        public string AdminDN { get; } = "CN=admin,DC=example,DC=com";
        public string AdminPassword { get; } = "admin-secret";

        /// <summary>
        /// The repository's root: the first folder above the test assembly that holds stubs/directory (CodeBase,
        /// since the runner may shadow-copy the assembly elsewhere).
        /// </summary>
        public static string RepositoryRoot
        {
            get
            {
                var folder = new DirectoryInfo(Path.GetDirectoryName(new Uri(typeof(DirectoryFixture).Assembly.CodeBase).LocalPath));
                // Walks up parent folders until one holds stubs/directory/start.sh; passing the
                // root leaves null.
                while (folder != null && !File.Exists(Path.Combine(folder.FullName, "stubs", "directory", "start.sh")))
                    folder = folder.Parent;
                if (folder == null) throw new DirectoryNotFoundException("No stubs/directory above the test assembly.");
                return folder.FullName;
            }
        }

        public void Dispose()
        {
            // stop.sh runs before the folder is deleted because it is handed that folder.
            Run("stop.sh", stateDirectory);
            System.IO.Directory.Delete(stateDirectory, true);
        }

        private static string Run(string script, string arguments)
        {
            var path = Path.Combine(RepositoryRoot, "stubs", "directory", script);
            var start = new ProcessStartInfo("/bin/sh", "\"" + path + "\" " + arguments)
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            };
            using (var process = Process.Start(start))
            {
                // Standard error is drained asynchronously while standard output is read, so a
                // full error pipe cannot stall the script.
                var errors = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output + errors.Result;
            }
        }
    }

    [CollectionDefinition("Directory")]
    public class DirectoryCollection : ICollectionFixture<DirectoryFixture>
    {
    }
}
