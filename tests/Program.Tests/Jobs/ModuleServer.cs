using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Program.Tests.Jobs
{
    /// <summary>
    /// The stand-in server (stubs/Server, built beside the tests) serving the downloads its data maker writes, on a
    /// free port of this machine; PROGRAM_SERVER points the app at <see cref="Address"/> while it runs. The data is made
    /// once a test run; each server serves a copy of its own, under <see cref="Root"/>, where it keeps what is posted to it.
    /// </summary>
    public sealed class ModuleServer : IDisposable
    {
        /// <summary>
        /// The data is made by the first server built in this process and shared by all later ones,
        /// each of which copies it.
        /// </summary>
        private static readonly Lazy<string> Made = new Lazy<string>(() =>
        {
            string made = Path.Combine(Path.GetTempPath(), "program-server-data-" + Guid.NewGuid().ToString("N"));
            // Waited for, so the data is complete before any server copies it.
            Run("--make", made).WaitForExit();
            return made;
        });

        private readonly Process process;
        private readonly string previousServer = Environment.GetEnvironmentVariable(RALNOFEN.Web.Web.ServerVariable);

        public string Root { get; } = Path.Combine(Path.GetTempPath(), "program-server-" + Guid.NewGuid().ToString("N"));

        public string Address { get; }

        public ModuleServer()
        {
            // Each server gets its own copy, so what one test posts never shows up under another
            // server's Root.
            Copy(Made.Value, Root);
            // Port 0 lets the system pick a free port. The listener is stopped again so the server
            // can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            process = Run("--root", Root, "--port", port.ToString());
            // Waits for the server's first line of output before the app is pointed at the server.
            process.StandardOutput.ReadLine();
            // The requests it goes on to note are read away, so that its output never fills.
            process.StandardOutput.ReadToEndAsync();
            Address = $"http://localhost:{port}/";
            Environment.SetEnvironmentVariable(RALNOFEN.Web.Web.ServerVariable, Address);
        }

        private static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
            {
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            }
            foreach (string directory in Directory.GetDirectories(from))
            {
                Copy(directory, Path.Combine(to, Path.GetFileName(directory)));
            }
        }

        private static Process Run(params string[] arguments)
        {
            // Output is redirected so that the first line can be awaited and the rest read away.
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "StandInServer.dll"));
            foreach (string argument in arguments)
            {
                start.ArgumentList.Add(argument);
            }
            return Process.Start(start);
        }

        public void Dispose()
        {
            // Restored first, before the server goes away.
            Environment.SetEnvironmentVariable(RALNOFEN.Web.Web.ServerVariable, previousServer);
            process.Kill();
            process.WaitForExit();
            process.Dispose();
            // Deleted only after the process has exited, so no file under Root is still held open.
            Directory.Delete(Root, true);
        }
    }
}
