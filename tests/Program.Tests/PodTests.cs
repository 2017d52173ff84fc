/*
 * Runs the pod and the sound-level meter against a PodStandIn process. Placing the class in the
 * "ProgramEnvironment" xUnit collection keeps its tests from running in parallel with others in
 * that collection. This matters because the pod test changes a process-wide environment variable.
 * Each test starts its own process and disposes it at the end of its scope.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Integrations.SLM;
using RALNOFEN.Audio;
using RALNOFEN.IO;
using Stimuli.Pod;
using Xunit;

namespace Program.Tests
{
    // The pod and the sound-level meter, each reached through the pod stand-in (stubs/Pod), which the test starts.
    [Collection("ProgramEnvironment")]
    public class PodTests
    {
        [Fact]
        public async Task PodKeepsTheAttenuationTheAppSets()
        {
            using var standIn = new PodStandIn();
            // Saves the old value so that the finally block can restore it.
            string previous = Environment.GetEnvironmentVariable(NativeMethods.PodPortVariable);
            Environment.SetEnvironmentVariable(NativeMethods.PodPortVariable, standIn.PortName);
            try
            {
                Assert.Equal(PodManager.InitializeResult.Success, await PodManager.Initialize());
                PodStateBatchUpdater batch = PodManager.CreateBatchUpdater();
                batch.SetAttenuation(AudioChannel.Left, 42.5);
                await batch.Send();
            }
            finally
            {
                // Release runs even if the test fails, so the serial port is freed before the test
                // opens it below.
                PodManager.Release();
                Environment.SetEnvironmentVariable(NativeMethods.PodPortVariable, previous);
            }

            // The device's state dump, read over its serial port once the app has let it go.
            using var port = new SerialPort(standIn.PortName, 9600) { ReadTimeout = 5000 };
            // The 5000 ms ReadTimeout turns a missing reply into a failed test instead of a hang;
            // ReadTo returns everything before the first '>'.
            port.Open();
            port.Write("HELP\r");
            string dump = port.ReadTo(">");
            // The 42.5 set on the left channel appears as "LA=425". The trailing space keeps a
            // longer number from matching. The check on "RA=1599" shows the right channel was not
            // changed by the batch.
            Assert.Contains("LA=425 ", dump);
            Assert.Contains("RA=1599 ", dump);
        }

        [Fact]
        public async Task SoundLevelMeterReadsTheMetersLevel()
        {
            // Binding to port 0 makes the OS pick a free port. The listener is stopped again so
            // that the child process can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int meterPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            using var standIn = new PodStandIn("--meter", meterPort.ToString(), "--level", "63.25");

            var meter = new SoundLevelMeter($"127.0.0.1:{meterPort}", "admin", "secret", false);
            Assert.True(await meter.Connect("Ch1", CancellationToken.None));
            // The level is compared to three decimal places against the 63.25 passed to the
            // process.
            Assert.Equal(63.25, await meter.GetToneLevelSPL(1000, 1, CancellationToken.None), 3);
        }

        // The built stand-in (copied beside the tests), started with 'dotnet'; it stops when its input closes.
        internal sealed class PodStandIn : IDisposable
        {
            private readonly Process process;

            /// <summary>
            /// Runs PodStandIn.dll under dotnet with the given arguments, then blocks until its
            /// first output line arrives, which becomes PortName. When any arguments are given, the
            /// constructor also waits for a second line before returning.
            /// </summary>
            public PodStandIn(params string[] arguments)
            {
                // Standard input is redirected so that Dispose can close it, and standard output
                // so that the constructor can read the lines.
                var start = new ProcessStartInfo("dotnet")
                {
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                };
                start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "PodStandIn.dll"));
                foreach (string argument in arguments)
                {
                    start.ArgumentList.Add(argument);
                }
                process = Process.Start(start);
                PortName = process.StandardOutput.ReadLine();
                if (arguments.Length > 0)
                {
                    process.StandardOutput.ReadLine();
                }
            }

            public string PortName { get; }

            /// <summary>
            /// Closes the process's input, waits up to 5 seconds for it to exit, and kills it if it
            /// has not.
            /// </summary>
            public void Dispose()
            {
                process.StandardInput.Close();
                if (!process.WaitForExit(5000))
                {
                    process.Kill();
                }
                process.Dispose();
            }
        }
    }
}
