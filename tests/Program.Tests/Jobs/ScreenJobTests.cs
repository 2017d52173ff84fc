/*
 * These tests drive the running program through a HostSession with text commands such as "click",
 * "type", "select" and "wait". They check the results in the lines the screen reports, in files
 * written under the host's data folder, and in the host's logs. The helpers build initialized
 * battery stages, poll the screen for text while real time passes, set an environment variable for
 * the length of an action, and ask the OS for a free loopback port. Every test opens its own host
 * in a using block. Being in the "ProgramEnvironment" collection, they run one at a time with the
 * other classes in it, so process-wide environment changes made here do not overlap with theirs.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using RALNOFEN.Artemis.Stimuli;
using RALNOFEN.Audio;
using RALNOFEN.Audio.Audiometry;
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
        /// <summary>
        /// Builds a stage of any battery stage type, fills its defaults with InitializeProperties,
        /// then runs the caller's setter, so the setter's values are the last written and the ones
        /// kept; the result is ready for RunBattery or a BatteryInfo.
        /// </summary>
        private static T Stage<T>(Action<T> set) where T : BatteryStageInfo, new()
        {
            var stage = new T();
            stage.InitializeProperties();
            set(stage);
            return stage;
        }

        /// <summary>
        /// An instructions stage with the fixed header "Note" and the given body, used where a test
        /// only needs text it can later find on screen or in a saved file.
        /// </summary>
        private static InstructionsStageInfo Instructions(string body) =>
            Stage<InstructionsStageInfo>(s => { s.HeaderText = "Note"; s.InstructionsText = body; });

        // Runs frames until the screen shows a line starting with the given text; real time passes meanwhile, for
        // what the stand-ins (server, pod, meter) answer from other processes.
        internal static void WaitFor(HostSession host, string start)
        {
            // At most 200 rounds of a 50 ms sleep plus a 0.05 s frame step, about ten seconds of
            // real time; the check comes first, so text already on screen costs no waiting.
            for (int i = 0; i < 200 && !host.Shows(start); i++)
            {
                // The sleep lets real time pass for other processes to answer, while the host's
                // "wait" command only moves the program forward.
                Thread.Sleep(50);
                host.Do("wait 0.05");
            }
            // Checking again after the loop covers the case where all 200 rounds ran out, and the
            // message carries the whole screen for diagnosis.
            Assert.True(host.Shows(start), "the screen never showed " + start + "\n" + string.Join("\n", host.Screen));
        }

        /// <summary>
        /// Sets a process-wide environment variable only while the action runs and restores the
        /// earlier value in finally, even when the action throws; a null value removes the
        /// variable, and a variable that was absent before is removed again afterwards.
        /// </summary>
        internal static void WithSetting(string name, string value, Action action)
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

        /// <summary>
        /// Binding a listener to port 0 makes the OS pick an unused loopback port; the port is read
        /// from the bound endpoint and the listener stopped, so the caller can hand that number to
        /// something else.
        /// </summary>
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
                // The tone button steps from the first screen to Left, then to Right, and the
                // third click saves; each level is typed while its channel is shown, so 88.5
                // belongs to the left and 90.25 to the right.
                host.Do("click calibrationTab", "click nextToneButton");
                Assert.True(host.Shows("[Text] SettingsMenuScene/calibrationPanel/calibrationChannelText \"Left\""));
                host.Do("type measuredLevelInputField 88.5", "click nextToneButton");
                Assert.True(host.Shows("[Text] SettingsMenuScene/calibrationPanel/calibrationChannelText \"Right\""));
                host.Do("type measuredLevelInputField 90.25", "click nextToneButton");

                // The saved file is read from System/Calibration.json, and after saving the button
                // reads "Begin" again, ready for a new round.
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
                // The pod port variable is removed here, so the search that the two continue
                // clicks start finds no paired pod and reports the error; the next continue
                // dismisses it.
                WithSetting(NativeMethods.PodPortVariable, null, () =>
                {
                    host.Do("click podCalibrationTab", "click podCalibrationPanel/continueButton", "click podCalibrationPanel/continueButton");
                    WaitFor(host, "[Text] SettingsMenuScene/podCalibrationPanel/instructionsText \"Calibration Error: Could not find a paired pod.\"");
                    host.Do("click podCalibrationPanel/continueButton");
                });

                // One free port serves both sides: the pod process is told to reach its meter on
                // it, and the program's web server setting points at the same port on 127.0.0.1.
                int meterPort = FreePort();
                using (var pod = new PodTests.PodStandIn("--meter", meterPort.ToString(), "--level", "70"))
                {
                    // Both settings stay set for the whole connect sequence, the inner one nested
                    // inside the outer, and both are restored in reverse order when the lambda
                    // returns.
                    WithSetting(NativeMethods.PodPortVariable, pod.PortName, () => WithSetting(Web.ServerVariable, $"http://127.0.0.1:{meterPort}/", () =>
                    {
                        host.Do("click podCalibrationPanel/continueButton", "click podCalibrationPanel/continueButton");
                        WaitFor(host, "[Text] SettingsMenuScene/podCalibrationPanel/instructionsText \"Connect SLM and enter IP Address\"");
                        // The IP, user name and password are typed into the meter's form; the
                        // continue that follows leads to the first headphone step, which shows
                        // that the pod and the meter both answered.
                        host.Do("type ipInputField 10.0.0.5", "type userNameInputField admin", "type passwordInputField secret",
                            "click podCalibrationPanel/continueButton");
                        WaitFor(host, "[Text] SettingsMenuScene/podCalibrationPanel/instructionsText \"Prepare Left (Black) headphone\"");
                        // Releases the pod held by PodManager while the pod process is still
                        // alive, before the using block disposes it.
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
                // "abc" cannot be read as a density, so after saving the field shows 96 again,
                // while the distance 600 is kept, written to GlobalData.json as a string, and the
                // source reads "Custom Values".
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
                // Luminance steps start at 1, there are 3 of them and each is 0.25 apart; the
                // "wait 0.5" lets the luminance scene load before its fields are typed.
                host.Do("click visualCalibrationTab", "click luminanceButton", "wait 0.5",
                    "type startingLuminanceInputField 1", "type stepCountInputField 3", "type stepSizeInputField 0.25",
                    "click nextButton");
                // The first next shows the starting value 1, two more clicks step down twice (1 to
                // 0.75 to 0.5), and a fourth passes the last of the three values, so the label is
                // gone.
                Assert.True(host.Shows("[Text] PLLuminanceScene/luminanceLabel \"1\""));
                host.Do("click nextButton", "click nextButton");
                Assert.True(host.Shows("[Text] PLLuminanceScene/luminanceLabel \"0.5\""));
                host.Do("click nextButton");
                Assert.False(host.Shows("[Text] PLLuminanceScene/luminanceLabel"));

                // Back leaves the luminance scene and returns to the settings screen, whose
                // continue button shows that it is open.
                host.Do("click backButton", "wait 0.5");
                Assert.True(host.Shows("[Button] SettingsMenuScene/continueButton"));
            }
        }

        [Fact]
        public void TitleLeadsToTheEditorManageAndReportsAndBackToTheSettings()
        {
            using (var host = new HostSession())
            {
                // The battery editor left untouched closes without asking to save.
                host.Do("click continueButton", "click newBatteryButton", "wait 0.5", "click cancelButton", "wait 0.5");
                // No modal dialog title appears, which is how an editor that is cancelled with no
                // change is told apart from one that asks to save.
                Assert.False(host.Shows("[Text] Main/modalDialog/Title"));
                host.Do("click manageButton", "wait 0.5");
                Assert.True(host.Shows("[Button] ManageEditorScene/openButton"));
                host.Do("click backButton", "wait 0.5", "click viewReportsButton", "wait 0.5");
                Assert.True(host.Shows("[Button] ViewReportsScene/backButton"));
                host.Do("click backButton", "wait 0.5", "click settingsButton", "wait 0.5");
                Assert.True(host.Shows("[Button] SettingsMenuScene/calibrationTab"));
                // The "TitleScene/" prefix matches any title button, so this shows that the title
                // screen is fully gone once settings opens.
                Assert.False(host.Shows("[Button] TitleScene/"));
            }
        }

        [Fact]
        public void TheBatteryEditorEditsAndRemovesStagesAndLoadsTheSavedBattery()
        {
            using (var host = new HostSession())
            {
                // Two stages are added; removeButton then takes out the Script, and the
                // Instructions stage is selected and edited so that its body "First" becomes
                // "Edited" before the battery is saved as "Edits".
                host.Do("click continueButton", "click newBatteryButton",
                    "click addSpecialButton", "select typeDropdown Instructions", "type Body First", "click submitButton",
                    "click addSpecialButton", "select typeDropdown Script", "click submitButton",
                    "click removeButton", "click Instructions", "click editStageButton", "type Body Edited", "click submitButton",
                    "type batteryNameInputField Edits", "click saveButton", "click OK");
                // The add-stage panel closed with its type, fields and buttons on each submit.
                Assert.DoesNotContain(host.Screen, line => line.Contains("BatteryEditorScene/addSpecialPanelControl/"));

                // The saved file proves the edit replaced the body rather than adding to it, and
                // that the removed Script stage was not written.
                string saved = File.ReadAllText(Path.Combine(host.DataFolder, "Batteries", "Edits.json"));
                Assert.Contains("Edited", saved);
                Assert.DoesNotContain("First", saved);
                Assert.DoesNotContain("Script", saved);

                // Reopening through manage loads the battery from disk; one stage button and its
                // edited body on the run show the saved state, not the editor's memory, being
                // used.
                host.Do("click cancelButton", "wait 0.5", "click manageButton", "wait 0.5", "click Edits", "click openButton", "wait 0.5");
                Assert.True(host.Shows("[Input] BatteryEditorScene/batteryNameInputField \"Edits\""));
                Assert.Single(host.Screen, line => line.Contains("batteryStageScrollArea/StageButton"));
                host.Do("click runButton", "wait 0.5");
                Assert.True(host.Shows("[Text] InstructionsScene/bodyText \"Edited\""));
            }
        }

        [Fact]
        public void TheAssessmentEditorSavesAnEditedSharedAssessmentWithAnAddedStimulusAndTestsIt()
        {
            using (var server = new ModuleServer())
            using (var host = new HostSession())
            {
                // The English digit recordings are downloaded first; the button's label changing
                // to "Redownload" marks the download as finished.
                host.Do("click modulesTab", "click digitsButtonEnglish");
                WaitFor(host, "[Button] SettingsMenuScene/modulesUI/digitsButtonEnglish \"Redownload\"");
                // A local assessment "Tone1" is added, its trial limit set to 20, a digit sequence
                // stimulus added and titled "Digits" with its digit count bound to the controller,
                // and a simple staircase chosen before saving.
                host.Do("click continueButton", "click newBatteryButton", "click addSpecialButton",
                    "type Assessment Name/Assessment Name Tone1", "click Add As Local/Add As Local", "click submitButton",
                    "click editStageButton", "wait 0.5", "type Maximum Trials/Maximum Trials 20",
                    "click transformsSettingsButton", "select Title Box/Stimuli Digit Sequence", "click Add Stimuli",
                    "click stimulusSettingsButton", "type Title/Title Digits", "select Digit Count/Title Box/Digit Count ControlledDigitCount",
                    "click algorithmSettingsButton", "select Controller/Controller Simple Staircase", "click saveButton");
                // Saving asks "Overwrite Assessment?" before Assessments/Tone1.json is written;
                // Overwrite and then OK confirm it.
                Assert.True(host.Shows("[Text] Main/modalDialog/Title \"Overwrite Assessment?\""));
                host.Do("click Overwrite", "click OK");

                string saved = File.ReadAllText(Path.Combine(host.DataFolder, "Assessments", "Tone1.json"));
                Assert.Contains("\"TrialLimit\": 20", saved);
                Assert.Contains("\"ItemTitle\": \"Digits\"", saved);
                // The controller is stored as the path "Task Configuration.Algorithm", not as the
                // text chosen in the dropdown.
                Assert.Contains("\"Controller\": \"Task Configuration.Algorithm\"", saved);

                // Tested from the editor: after the warning that no level regulation is set, its task screen opens.
                host.Do("click runButton", "wait 1");
                Assert.True(host.Shows("[Text] InstructionsScene/headerText \"Level Regulation Warning\""));
                host.Do("click continueButton", "wait 1");
                Assert.True(host.Shows("[Button] DigitSequenceTaskScene/"));
                // The added stimulus plays its three digits; the answer typed (no digit played is 0) is logged against them,
                // and the staircase that the digit count is linked to takes the next sequence down to two digits.
                host.Do("wait 5", "click 0", "click 0", "click 0", "click submitButton", "wait 8");
                // The log whose name has "_Tone1_" in it holds trial 0 with its targets and the
                // three zero answers; inputDisplay then shows two blanks for the next, shorter
                // sequence.
                Assert.Contains(host.Log("_Tone1_"), line => line.StartsWith("{\"Trial\":0,\"Targets\":[") && line.Contains("\"Responses\":[0,0,0]"));
                Assert.True(host.Shows("[Text] DigitSequenceTaskScene/inputDisplay \"_ _\""));
            }
        }

        [Fact]
        public void ThePLAssessmentEditorTestsTheEditedTaskAndUpdatesItsStageInTheSavedBattery()
        {
            using (var host = new HostSession())
            {
                // A new PL assessment "Vis1" is added and opened, then the algorithm tab is
                // visited and left, so the general tab is built a second time.
                host.Do("click continueButton", "click newBatteryButton", "click addSpecialButton",
                    "select typeDropdown New PL Assessment", "type Assessment Name/Assessment Name Vis1", "click submitButton",
                    "click editStageButton", "wait 0.5", "click algorithmSettingsButton", "click generalSettingsButton");
                // Back from the algorithm tab, the general tab shows each field once.
                Assert.DoesNotContain(host.Screen, line => line.Contains("Task Configuration#"));
                host.Do("select Task Configuration TL Task", "type Trials/Trials 6", "click runButton", "wait 1");
                // The first line of the "_Vis1_" log records the settings of the task being
                // tested, so the task type and trial count chosen in the editor can be read back
                // from it.
                string tested = host.Log("_Vis1_")[0];
                Assert.Contains("\"TaskType\":\"TLTask\"", tested);
                Assert.Contains("\"TrialCount\":6", tested);

                // The test is quit with Yes, the assessment saved from its editor, and then the
                // battery saved as "Seeing" from the battery editor, in that order.
                host.Do("click quitButton", "click Yes", "wait 0.5", "click saveButton", "click OK",
                    "click cancelButton", "wait 0.5", "type batteryNameInputField Seeing", "click saveButton", "click OK");
                string saved = File.ReadAllText(Path.Combine(host.DataFolder, "Batteries", "Seeing.json"));
                Assert.Contains("\"Vis1\"", saved);
                // The battery file allows whitespace after the colon, while the log line above is
                // matched with none.
                Assert.Matches("\"TrialCount\":\\s*6", saved);
            }
        }

        [Fact]
        public void TheControlledStageEditorUpdatesItsPodStageInTheSavedBattery()
        {
            using (var host = new HostSession())
            {
                // A pod Yes/No stage named "Beeps" gets frequency 2000 in its own editor, is saved
                // there, and the battery is then saved as "Hearing".
                host.Do("click continueButton", "click newBatteryButton", "click addSpecialButton",
                    "select typeDropdown New Pod Stage", "select Pod Stage Type/Pod Stage Type Pod Yes/No Task",
                    "type Stage Name/Stage Name Beeps", "click submitButton",
                    "click editStageButton", "wait 0.5", "type Frequency/Frequency 2000", "click saveButton", "click OK",
                    "click cancelButton", "wait 0.5", "type batteryNameInputField Hearing", "click saveButton", "click OK");

                string saved = File.ReadAllText(Path.Combine(host.DataFolder, "Batteries", "Hearing.json"));
                Assert.Contains("\"Beeps\"", saved);
                // The match allows any whitespace after the colon, however the battery file is
                // laid out.
                Assert.Matches("\"Frequency\":\\s*2000", saved);
            }
        }

        [Fact]
        public void ManageOpensAnAssessmentInItsEditorAndDeletesABattery()
        {
            using (var host = new HostSession())
            {
                // The assessment and the battery are written straight through serialization, and
                // SavedNew shows that neither existed before, so manage must list them from disk.
                var assessment = new AssessmentInfo();
                assessment.InitializeProperties();
                assessment.Name = "Kept";
                Assert.Equal(SaveDataResult.SavedNew, AssessmentSerialization.AddSharedAssessment(assessment));
                Assert.Equal(SaveDataResult.SavedNew, BatterySerialization.AddBattery(new BatteryInfo("Old", "", new BatteryStageInfo[] { Instructions("Old") })));

                host.Do("click continueButton", "click manageButton", "wait 0.5", "click Kept", "click openButton", "wait 0.5");
                Assert.True(host.Shows("[Input] AssessmentEditorScene/generalSettingsPanel/widgetArea/Assessment Name/Assessment Name \"Kept\""));

                // Cancel goes from the assessment editor back to manage; deleting "Old" needs a
                // Yes, and afterwards the file and its list entry are gone while the assessment
                // "Kept" is still listed.
                host.Do("click cancelButton", "wait 0.5", "click Old", "click deleteButton", "click Yes", "wait 0.5");
                Assert.False(File.Exists(Path.Combine(host.DataFolder, "Batteries", "Old.json")));
                Assert.False(host.Shows("[Button] ManageEditorScene/batteryListArea/Old"));
                Assert.True(host.Shows("[Button] ManageEditorScene/assessmentListArea/Kept"));
            }
        }

        [Fact]
        public void ReportsListTheRunBatteryAndTheLogsItWrote()
        {
            using (var host = new HostSession())
            {
                // RunBattery starts the battery "Seen" at once; the commands that follow finish
                // it, leave the editor, and go back to the title before reports are opened.
                host.RunBattery("Seen", Instructions("Hello"));
                host.Do("click continueButton", "wait 1", "click cancelButton", "wait 0.5", "click backButton", "wait 0.5",
                    "click viewReportsButton", "wait 0.5");
                // Exactly one report button begins with the battery name and a space; its label is
                // the first quoted text on that line, e.g. `[Button] .../Seen "abc"` gives abc,
                // and that label is what the click names.
                string report = host.Screen.Single(line => line.StartsWith("[Button] ViewReportsScene/reportListArea/Seen "));
                host.Do("click " + report.Split('"')[1]);

                string contents = host.Screen.Single(line => line.StartsWith("[Text] ViewReportsScene/reportContentsText"));
                Assert.Contains("Battery: Seen", contents);
                Assert.Contains("_Battery_", contents);
            }
        }

        [Fact]
        public void VisualizationShowsTheAssessmentOpenedInTheEditor()
        {
            using (var host = new HostSession())
            {
                // A shared assessment "Sweep" with one frequency modulation stimulus titled "FM"
                // is saved before the host opens it; BuildPartialPropertyGroup runs after the
                // stimulus is added and before the save.
                var assessment = new AssessmentInfo();
                assessment.InitializeProperties();
                assessment.Name = "Sweep";
                var tone = new FrequencyModulationStimulus();
                tone.InitializeProperties();
                tone.ItemTitle = "FM";
                assessment.StimulusCollection.Stimuli.Add(tone);
                assessment.BuildPartialPropertyGroup();
                Assert.Equal(SaveDataResult.SavedNew, AssessmentSerialization.AddSharedAssessment(assessment));

                host.Do("click continueButton", "click manageButton", "wait 0.5", "click Sweep", "click openButton", "wait 0.5",
                    "click visualizeButton", "wait 0.5");
                // Whether the level warning comes before visualization is not fixed here, so it is
                // passed only when shown.
                if (host.Shows("[Text] InstructionsScene/headerText \"Level Regulation Warning\""))
                {
                    host.Do("click continueButton", "wait 0.5");
                }

                Assert.True(host.Shows("[Text] VisualizationScene/visualizationTitle \"Sweep\""), string.Join("\n", host.Screen));
                // No modal dialog title is on screen, so the scene opened without an error dialog;
                // close returns to the assessment editor.
                Assert.False(host.Shows("[Text] Main/modalDialog/Title"), string.Join("\n", host.Screen));
                host.Do("click closeButton", "wait 0.5");
                Assert.True(host.Shows("[Button] AssessmentEditorScene/visualizeButton"));
            }
        }

        [Fact]
        public void TheSoundLevelWarningHoldsTheBatteryUntilTheVolumeIsFull()
        {
            using (var host = new HostSession())
            {
                // A configuration stage that demands full volume comes first, so the instructions
                // behind it are held while the system volume is 0.5.
                var options = new SoundLevelDialog.SoundConfigurationOptions();
                options.InitializeProperties();
                options.RequireFullVolume = true;
                WithSetting(NativeMethods.VolumeVariable, "0.5", () =>
                {
                    host.RunBattery("Loud", Stage<ConfigurationStageInfo>(s => s.BatteryStageConfiguration = options), Instructions("Loud enough"));
                    Assert.True(host.Shows("[Text] InstructionsScene/headerText \"Volume Warning\""));
                    host.Do("click continueButton", "wait 0.5");
                    // The warning names the volume read, 0.5 shown as 50%, and a further continue
                    // at that volume leaves the warning on screen.
                    Assert.Contains(host.Screen, line => line.StartsWith("[Text] SoundLevelWarningScene/warningText") && line.Contains("(System volume: 50%)"));
                    host.Do("click continueButton", "wait 0.5");
                    Assert.True(host.Shows("[Text] SoundLevelWarningScene/warningText"));
                });
                // Only this one click runs with the volume at 1, and it lets the battery pass on
                // to the instructions.
                WithSetting(NativeMethods.VolumeVariable, "1", () => host.Do("click continueButton", "wait 0.5"));

                Assert.True(host.Shows("[Text] InstructionsScene/bodyText \"Loud enough\""));
            }
        }

        [Fact]
        public void ThePodCalibrationViewShowsTheSavedCalibrationsLevels()
        {
            using (var host = new HostSession())
            {
                // A calibration is built directly: for each level, 40 and 60, one 1000 Hz pure
                // tone value per ear (left 0.04 and 0.06, right 0.08 and 0.12), then finalized.
                AudiometricCalibration.InitiateCalibration(RETSPLManager.GetRETSPL("DD450"));
                foreach (double level in new[] { 40.0, 60.0 })
                {
                    AudiometricCalibration.PushCalibrationValue(level, AudiometricCalibration.CalibrationSet.PureTone, 1000, AudioChannel.Left, 0.001 * level);
                    AudiometricCalibration.PushCalibrationValue(level, AudiometricCalibration.CalibrationSet.PureTone, 1000, AudioChannel.Right, 0.002 * level);
                }
                AudiometricCalibration.FinalizeCalibrationResults();

                host.Do("click podCalibrationTab", "click viewCalibrationButton", "wait 0.5");
                Assert.True(host.Shows("[Dropdown] PodViewCalibrationScene/objects/frequencyDropdown \"1000 Hz\""), string.Join("\n", host.Screen));
                Assert.False(host.Shows("[Text] PodViewCalibrationScene/objects/calibrationDateText \"No Calibration\""));
                // The view picks 1000 Hz, shows a calibration date rather than "No Calibration",
                // and has two table lines, one for each level pushed.
                Assert.Equal(2, host.Screen.Count(line => line.Contains("/tableContent/")));

                host.Do("click backButton", "wait 0.5");
                Assert.True(host.Shows("[Button] SettingsMenuScene/podCalibrationPanel/viewCalibrationButton"));
            }
        }

        [Fact]
        public void ModulesDownloadTheDigitRecordingsAndTheStandardBatteriesFromTheServer()
        {
            using (var host = new HostSession())
            using (var server = new ModuleServer())
            {
                // The server setting points at the ModuleServer for the digits download, the
                // standard batteries check and their update, all done while the setting holds.
                WithSetting(Web.ServerVariable, server.Address, () =>
                {
                    host.Do("click modulesTab", "click digitsButtonEnglish");
                    WaitFor(host, "[Button] SettingsMenuScene/modulesUI/digitsButtonEnglish \"Redownload\"");
                    // After the digits, the standard batteries button offers "Update", and
                    // clicking it turns the label to "Updated".
                    WaitFor(host, "[Button] SettingsMenuScene/modulesUI/standardBatteriesButton \"Update\"");
                    host.Do("click standardBatteriesButton");
                    WaitFor(host, "[Button] SettingsMenuScene/modulesUI/standardBatteriesButton \"Updated\"");
                });

                // Ten .wav files are found anywhere under Modules/Digits, and the downloaded
                // "Screening" battery opens in the editor with its shared "Digits" stage.
                string[] digits = Directory.GetFiles(Path.Combine(host.DataFolder, "Modules", "Digits"), "*.wav", SearchOption.AllDirectories);
                Assert.Equal(10, digits.Length);
                host.Do("click continueButton", "click manageButton", "wait 0.5", "click Screening", "click openButton", "wait 0.5");
                Assert.True(host.Shows("[Button] BatteryEditorScene/batteryStageScrollView/Viewport/batteryStageScrollArea/StageButton \"Shared: Digits\""));
                // Run as downloaded, after the level warning, its digit stimulus plays a trial that is answered and logged.
                host.Do("click runButton", "wait 1", "click continueButton", "wait 5", "click 1", "click 2", "click 3", "click submitButton", "wait 3");
                Assert.Contains(host.Log("_Digits_"), line => line.StartsWith("{\"Trial\":0,\"Targets\":["));
            }
        }

        [Fact]
        public void StudyLoginRegistersANewUserAndOffersTheirFirstSession()
        {
            using (var host = new HostSession())
            using (var server = new ModuleServer())
            {
                WithSetting(Web.ServerVariable, server.Address, () =>
                {
                    // A new user "Pat" is created through the input dialog while the server
                    // setting points at the ModuleServer.
                    host.Do("click createNewUserButton", "type modalDialog/Input Pat", "click OK");
                    // The session's first element runs at once; quitting it leaves the session to be resumed.
                    WaitFor(host, "[Text] BreakScene/breakText \"Welcome to the study.\"");
                    // Quitting with Yes returns to the user list; picking Pat and starting brings
                    // up "Resume Session" for the session that was left open.
                    host.Do("click quitButton", "click Yes", "wait 0.5");
                    WaitFor(host, "[Button] SettingsMenuScene/userIDMenu/userButtonPanel/userButtonTemplate(Clone) \"Pat\"");
                    host.Do("click Pat", "click startButton");
                    WaitFor(host, "[Text] Main/modalDialog/Title \"Resume Session\"");
                });

                // The user's protocol is saved as Protocols/Pat.json, and one of the files the
                // server received under "posted" carries the user name.
                Assert.True(File.Exists(Path.Combine(host.DataFolder, "Protocols", "Pat.json")));
                Assert.Contains("\"userName\":\"Pat\"", string.Join("\n", Directory.GetFiles(Path.Combine(server.Root, "posted")).Select(File.ReadAllText)));
            }
        }
    }
}
