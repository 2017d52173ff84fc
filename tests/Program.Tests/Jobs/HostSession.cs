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
            // A new GUID per session, so each session's folder name differs.
            DataFolder = Path.Combine(Path.GetTempPath(), "program-job-" + Guid.NewGuid().ToString("N"));
            // Set before Boot so the booted program works in the fresh folder; the old value is
            // kept to be restored in Dispose.
            Environment.SetEnvironmentVariable("PROGRAM_DATA", DataFolder);
            Player.Reset();
            ProgramHost.Boot();
        }

        /// <summary>Quits the program and starts it again on the same data folder.</summary>
        public HostSession Restart()
        {
            // The data folder is kept, so what the earlier run saved is there after the new boot.
            LogManager.ClearAllLogs();
            Player.Reset();
            ProgramHost.Boot();
            return this;
        }

        /// <summary>Runs host commands, one a line; a command that reaches nothing fails the test.</summary>
        public HostSession Do(params string[] commands)
        {
            foreach (string command in commands)
            {
                var said = new List<string>();
                // Each command's lines are collected on their own, so the check below looks only
                // at what that command said.
                ProgramHost.Execute(command, said.Add);
                Output.AddRange(said);
                Assert.DoesNotContain(said, line => line.StartsWith("not reached") || line.StartsWith("unknown command"));
            }
            return this;
        }

        public List<string> Screen => ProgramHost.Screen();

        /// <summary>
        /// Saves a battery of the given stages (as the battery editor saves one), then, from the settings screen, opens
        /// it from Manage in the battery editor and runs it.
        /// </summary>
        public HostSession RunBattery(string name, params Stimuli.BatteryStageInfo[] stages)
        {
            var battery = new Stimuli.BatteryInfo(name, "", stages);
            // SavedNew is required, so a name already saved in this data folder fails the test;
            // use each name once per session.
            Assert.Equal(SaveDataResult.SavedNew, Serialization.BatterySerialization.AddBattery(battery));
            return Do("click continueButton", "click manageButton", "click " + name, "click openButton", "click runButton", "wait 0.5");
        }

        /// <summary>Whether a line of the screen starts with the given text.</summary>
        public bool Shows(string start) => Screen.Any(line => line.StartsWith(start, StringComparison.Ordinal));

        /// <summary>The lines of the newest log file whose name holds the given part, under the data folder.</summary>
        public string[] Log(string namePart)
        {
            // With no matching file LastOrDefault gives null, which the next assert reports with
            // the name part.
            string file = Directory.GetFiles(DataFolder, "*" + namePart + "*", SearchOption.AllDirectories)
                .OrderBy(File.GetLastWriteTimeUtc).LastOrDefault();
            Assert.True(file != null, "no log file named *" + namePart + "*");
            return File.ReadAllLines(file);
        }

        public void Dispose()
        {
            // The app's logs end as at quitting, before their folder goes.
            LogManager.ClearAllLogs();
            Player.Reset();
            // A null previous value removes the variable again.
            Environment.SetEnvironmentVariable("PROGRAM_DATA", previousData);
            try
            {
                // An IOException from the delete is ignored, leaving the folder in the temp path.
                Directory.Delete(DataFolder, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
