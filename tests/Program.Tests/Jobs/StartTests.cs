using System.Linq;
using Xunit;

namespace Program.Tests.Jobs
{
    // The start and the battery editor's round trip, through the host's boot and commands.
    [Collection("ProgramEnvironment")]
    public class StartTests
    {
        [Fact]
        public void TheProgramOpensOnTheSettingsScreenAndLeadsOnToTheTitleScreen()
        {
            using (var host = new HostSession())
            {
                Assert.Contains(host.Screen, line => line.StartsWith("[Button] SettingsMenuScene/continueButton"));

                host.Do("click continueButton");

                Assert.Contains(host.Screen, line => line.StartsWith("[Button] TitleScene/newBatteryButton"));
                Assert.DoesNotContain(host.Screen, line => line.Contains("SettingsMenuScene"));
            }
        }

        [Fact]
        public void ABatteryBuiltInTheEditorIsSavedAndRunsItsStagesIntoTheBatteryLog()
        {
            using (var host = new HostSession())
            {
                host.Do("click continueButton", "click newBatteryButton",
                    "click addSpecialButton", "select typeDropdown Instructions", "type Body Hello there", "click submitButton",
                    "click addSpecialButton", "select typeDropdown Script",
                    "type Script/Script global int done = 0; void Run() { done = 7; }", "click submitButton",
                    "type batteryNameInputField Walk", "click saveButton", "click OK", "click runButton", "wait 1");

                Assert.Contains(host.Screen, line => line == "[Text] InstructionsScene/bodyText \"Hello there\"");
                host.Do("click continueButton", "wait 1");

                Assert.True(System.IO.File.Exists(System.IO.Path.Combine(host.DataFolder, "Batteries", "Walk.json")));
                string[] log = host.Log("_Battery_");
                Assert.Contains(log, line => line.Contains("\"Task\":\"Instructions\"") && line.Contains("Hello there"));
                Assert.Contains(log, line => line.Contains("\"Task\":\"Script\"") && line.Contains("\"done\":7"));
                Assert.Contains(host.Screen, line => line.StartsWith("[Button] BatteryEditorScene/runButton"));
            }
        }
    }
}
