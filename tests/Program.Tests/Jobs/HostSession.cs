using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Host;
using UnityEngine.StandIn;
using Xunit;

namespace Program.Tests.Jobs
{
    /// <summary>
    /// The program booted as examples/Host boots it, on a data folder of its own (PROGRAM_DATA), driven by the host's
    /// commands. Tests that use it belong to the "ProgramEnvironment" collection.
    /// </summary>
    public sealed class HostSession : IDisposable
    {
        private readonly string previousData;
        public string DataFolder { get; }
        public List<string> Output { get; } = new List<string>();

        public HostSession()
        {
            previousData = Environment.GetEnvironmentVariable("PROGRAM_DATA");
            DataFolder = Path.Combine(Path.GetTempPath(), "program-job-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("PROGRAM_DATA", DataFolder);
            Player.Reset();
            ProgramHost.Boot();
        }

        /// <summary>Runs host commands, one a line; a command that reaches nothing fails the test.</summary>
        public HostSession Do(params string[] commands)
        {
            foreach (string command in commands)
            {
                var said = new List<string>();
                ProgramHost.Execute(command, said.Add);
                Output.AddRange(said);
                Assert.DoesNotContain(said, line => line.StartsWith("not reached") || line.StartsWith("unknown command"));
            }
            return this;
        }

        public List<string> Screen => ProgramHost.Screen();

        /// <summary>The lines of the newest log file whose name holds the given part, under the data folder.</summary>
        public string[] Log(string namePart)
        {
            string file = Directory.GetFiles(DataFolder, "*" + namePart + "*", SearchOption.AllDirectories)
                .OrderBy(File.GetLastWriteTimeUtc).LastOrDefault();
            Assert.True(file != null, "no log file named *" + namePart + "*");
            return File.ReadAllLines(file);
        }

        public void Dispose()
        {
            Player.Reset();
            Environment.SetEnvironmentVariable("PROGRAM_DATA", previousData);
            try
            {
                Directory.Delete(DataFolder, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
