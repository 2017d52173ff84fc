using System;
using System.IO;
using Host;
using UnityEngine.StandIn;
using Xunit;

namespace Program.Tests
{
    // The program's start as examples/Host boots it. Sets PROGRAM_DATA, hence the shared collection.
    [Collection("ProgramEnvironment")]
    public class StartTests
    {
        [Fact]
        public void TheProgramOpensOnTheSettingsScreenAndLeadsOnToTheTitleScreen()
        {
            string previous = Environment.GetEnvironmentVariable("PROGRAM_DATA");
            string folder = Path.Combine(Path.GetTempPath(), "program-start-" + Guid.NewGuid().ToString("N"));
            try
            {
                Environment.SetEnvironmentVariable("PROGRAM_DATA", folder);
                Player.Reset();
                ProgramHost.Boot();
                Assert.Contains(ProgramHost.Screen(), line => line.StartsWith("[Button] SettingsMenuScene/continueButton"));

                ProgramHost.Execute("click continueButton", _ => { });

                Assert.Contains(ProgramHost.Screen(), line => line.StartsWith("[Button] TitleScene/newBatteryButton"));
                Assert.DoesNotContain(ProgramHost.Screen(), line => line.Contains("SettingsMenuScene"));
            }
            finally
            {
                Player.Reset();
                Environment.SetEnvironmentVariable("PROGRAM_DATA", previous);
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
        }
    }
}
