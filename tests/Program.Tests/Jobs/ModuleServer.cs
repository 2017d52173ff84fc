using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Program.Tests.Jobs
{
    /// <summary>
    /// The stand-in server (stubs/Server, built beside the tests) serving the downloads its data maker writes, on a
    /// free port of this machine; <see cref="Address"/> is what PROGRAM_SERVER is set to.
    /// </summary>
    public sealed class ModuleServer : IDisposable
    {
        private readonly Process process;
        private readonly string root = Path.Combine(Path.GetTempPath(), "program-server-" + Guid.NewGuid().ToString("N"));

        public string Address { get; }

        public ModuleServer()
        {
            Run("--make", root).WaitForExit();
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            process = Run("--root", root, "--port", port.ToString());
            process.StandardOutput.ReadLine();
            // The requests it goes on to note are read away, so that its output never fills.
            process.StandardOutput.ReadToEndAsync();
            Address = $"http://localhost:{port}/";
        }

        private static Process Run(params string[] arguments)
        {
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
            process.Kill();
            process.Dispose();
            Directory.Delete(root, true);
        }
    }
}
