using System.IO;
using RALNOFEN.Web;
using Xunit;

namespace Program.Tests.Jobs
{
    // The study flow: a user registered through the study server runs their session's elements, one after another,
    // and the device locks down when the session ends.
    [Collection("ProgramEnvironment")]
    public class StudyJobTests
    {
        [Fact]
        public void ASessionRunsItsMessageAndItsBatteryThenLocksTheDeviceDown()
        {
            using (var host = new HostSession())
            using (var server = new ModuleServer())
            {
                // Registration must happen while the study server's address is set, and the
                // welcome message must show while it is set.
                ScreenJobTests.WithSetting(Web.ServerVariable, server.Address, () =>
                {
                    host.Do("click createNewUserButton", "type modalDialog/Input Sam", "click OK");
                    ScreenJobTests.WaitFor(host, "[Text] BreakScene/breakText \"Welcome to the study.\"");
                });

                // The message ends by itself after its time limit; the battery's instructions wait for the user.
                host.Do("wait 5.5");
                // On failure, the screen is printed to show where the session stopped.
                Assert.True(host.Shows("[Text] InstructionsScene/headerText \"Daily task\""), string.Join("\n", host.Screen));
                host.Do("click continueButton", "wait 0.5");

                Assert.True(host.Shows("[Text] InstructionsScene/headerText \"Session Completed\""));
                Assert.True(host.Shows("[Text] InstructionsScene/bodyText \"You are finished with the study.\""));
                // With no continue button, the user cannot go past the end of the session.
                Assert.False(host.Shows("[Button] InstructionsScene/continueButton"));
                Assert.Contains(host.Log("Sam_Battery_"), line => line.Contains("\"Header\":\"Daily task\""));
                // The finished flag is kept in the user's study file, named after the registered
                // user.
                Assert.Contains("\"StudyFinished\": true", File.ReadAllText(Path.Combine(host.DataFolder, "Study", "Sam.json")));
            }
        }
    }
}
