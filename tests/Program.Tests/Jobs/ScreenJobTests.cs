using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using RALNOFEN.Artemis.Stimuli;
using RALNOFEN.IO;
using RALNOFEN.Parameters;
using RALNOFEN.Web;
using Serialization;
using Stimuli;
using Stimuli.FM;
using Stimuli.Pod;
using Xunit;

namespace Program.Tests.Jobs
{
    // The screens and editors: the settings pages, the title, the editors, manage, reports, visualization and the
    // warnings and calibrations that open from them, each reached from the first screen by the host's commands.
    [Collection("ProgramEnvironment")]
    public class ScreenJobTests
    {
        private static T Stage<T>(Action<T> set) where T : BatteryStageInfo, new()
        {
            var stage = new T();
            stage.InitializeProperties();
            set(stage);
            return stage;
        }

        private static InstructionsStageInfo Instructions(string body) =>
            Stage<InstructionsStageInfo>(s => { s.HeaderText = "Note"; s.InstructionsText = body; });

        // Runs frames until the screen shows a line starting with the given text; real time passes meanwhile, for
        // what the stand-ins (server, pod, meter) answer from other processes.
        private static void WaitFor(HostSession host, string start)
        {
            for (int i = 0; i < 200 && !host.Shows(start); i++)
            {
                Thread.Sleep(50);
                host.Do("wait 0.05");
            }
            Assert.True(host.Shows(start), "the screen never showed " + start + "\n" + string.Join("\n", host.Screen));
        }

        private static void WithSetting(string name, string value, Action action)
        {
            string previous = Environment.GetEnvironmentVariable(name);
            Environment.SetEnvironmentVariable(name, value);
            try
            {
                action();
            }
            finally
            {
                Environment.SetEnvironmentVariable(name, previous);
            }
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void AudioCalibrationSavesTheLevelsMeasuredForEachEar()
        {
            using (var host = new HostSession())
            {
                host.Do("click calibrationTab", "click nextToneButton");
                Assert.True(host.Shows("[Text] SettingsMenuScene/calibrationPanel/calibrationChannelText \"Left\""));
                host.Do("type measuredLevelInputField 88.5", "click nextToneButton");
                Assert.True(host.Shows("[Text] SettingsMenuScene/calibrationPanel/calibrationChannelText \"Right\""));
                host.Do("type measuredLevelInputField 90.25", "click nextToneButton");

                string saved = File.ReadAllText(Path.Combine(host.DataFolder, "System", "Calibration.json"));
                Assert.Contains("\"LevelLeft\": 88.5", saved);
                Assert.Contains("\"LevelRight\": 90.25", saved);
                Assert.True(host.Shows("[Text] SettingsMenuScene/calibrationPanel/nextToneText \"Begin\""));
            }
        }

        [Fact]
        public void PodCalibrationReportsAMissingPodThenConnectsToThePodAndTheMeter()
        {
            using (var host = new HostSession())
            {
                WithSetting(NativeMethods.PodPortVariable, null, () =>
                {
                    host.Do("click podCalibrationTab", "click podCalibrationPanel/continueButton", "click podCalibrationPanel/continueButton");
                    WaitFor(host, "[Text] SettingsMenuScene/podCalibrationPanel/instructionsText \"Calibration Error: Could not find a paired pod.\"");
                    host.Do("click podCalibrationPanel/continueButton");
                });

                int meterPort = FreePort();
                using (var pod = new PodTests.PodStandIn("--meter", meterPort.ToString(), "--level", "70"))
                {
                    WithSetting(NativeMethods.PodPortVariable, pod.PortName, () => WithSetting(Web.ServerVariable, $"http://127.0.0.1:{meterPort}/", () =>
                    {
                        host.Do("click podCalibrationPanel/continueButton", "click podCalibrationPanel/continueButton");
                        WaitFor(host, "[Text] SettingsMenuScene/podCalibrationPanel/instructionsText \"Connect SLM and enter IP Address\"");
                        host.Do("type ipInputField 10.0.0.5", "type userNameInputField admin", "type passwordInputField secret",
                            "click podCalibrationPanel/continueButton");
                        WaitFor(host, "[Text] SettingsMenuScene/podCalibrationPanel/instructionsText \"Prepare Left (Black) headphone\"");
                        PodManager.Release();
                    }));
                }
            }
        }

        [Fact]
        public void VisualCalibrationKeepsTheSavedDistanceAndRefusesAnInvalidDensity()
        {
            using (var host = new HostSession())
            {
                host.Do("click visualCalibrationTab", "type distanceInputField 600", "type dpiInputField abc", "click saveValuesButton");

                Assert.True(host.Shows("[Input] SettingsMenuScene/visualCalibrationPanel/dpiInputField \"96\""));
                Assert.True(host.Shows("[Text] SettingsMenuScene/visualCalibrationPanel/calibrationSourceText \"Custom Values\""));
                string saved = File.ReadAllText(Path.Combine(host.DataFolder, "System", "GlobalData.json"));
                Assert.Contains("\"VisualCalibration.DistanceToScreenMm\": \"600\"", saved);
            }
        }

        [Fact]
        public void LuminanceCalibrationStepsThroughTheLuminancesOfItsTable()
        {
            using (var host = new HostSession())
            {
                host.Do("click visualCalibrationTab", "click luminanceButton", "wait 0.5",
                    "type startingLuminanceInputField 1", "type stepCountInputField 3", "type stepSizeInputField 0.25",
                    "click nextButton");
                Assert.True(host.Shows("[Text] PLLuminanceScene/luminanceLabel \"1\""));
                host.Do("click nextButton", "click nextButton");
                Assert.True(host.Shows("[Text] PLLuminanceScene/luminanceLabel \"0.5\""));
                host.Do("click nextButton");
                Assert.False(host.Shows("[Text] PLLuminanceScene/luminanceLabel"));

                host.Do("click backButton", "wait 0.5");
                Assert.True(host.Shows("[Button] SettingsMenuScene/continueButton"));
            }
        }

        [Fact]
        public void TitleLeadsToManageAndReportsAndBackToTheSettings()
        {
            using (var host = new HostSession())
            {
                host.Do("click continueButton", "click manageButton", "wait 0.5");
                Assert.True(host.Shows("[Button] ManageEditorScene/openButton"));
                host.Do("click backButton", "wait 0.5", "click viewReportsButton", "wait 0.5");
                Assert.True(host.Shows("[Button] ViewReportsScene/backButton"));
                host.Do("click backButton", "wait 0.5", "click settingsButton", "wait 0.5");
                Assert.True(host.Shows("[Button] SettingsMenuScene/calibrationTab"));
                Assert.False(host.Shows("[Button] TitleScene/"));
            }
        }

        [Fact]
        public void TheBatteryEditorEditsAndRemovesStagesAndLoadsTheSavedBattery()
        {
            using (var host = new HostSession())
            {
                host.Do("click continueButton", "click newBatteryButton",
                    "click addSpecialButton", "select typeDropdown Instructions", "type Body First", "click submitButton",
                    "click addSpecialButton", "select typeDropdown Script", "click submitButton",
                    "click removeButton", "click Instructions", "click editStageButton", "type Body Edited", "click submitButton",
                    "type batteryNameInputField Edits", "click saveButton", "click OK");

                string saved = File.ReadAllText(Path.Combine(host.DataFolder, "Batteries", "Edits.json"));
                Assert.Contains("Edited", saved);
                Assert.DoesNotContain("First", saved);
                Assert.DoesNotContain("Script", saved);

                host.Do("click cancelButton", "wait 0.5", "click manageButton", "wait 0.5", "click Edits", "click openButton", "wait 0.5");
                Assert.True(host.Shows("[Input] BatteryEditorScene/batteryNameInputField \"Edits\""));
                Assert.Single(host.Screen, line => line.Contains("batteryStageScrollArea/StageButton"));
                host.Do("click runButton", "wait 0.5");
                Assert.True(host.Shows("[Text] InstructionsScene/bodyText \"Edited\""));
            }
        }
    }
}
