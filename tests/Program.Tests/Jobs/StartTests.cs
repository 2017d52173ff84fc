/*
 * These tests check how the program starts, then follow batteries through the editor: one built,
 * saved and run, one saved in an earlier run and opened in the next, and a cancellation task stage
 * run until its first row is logged. RunBefore makes the earlier run in a separate host process on
 * the same data folder, and the test's own host is then restarted to read what that run saved.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Program.Tests.Jobs
{
    // The start and the battery editor's round trip, through the host's boot and commands.
    [Collection("ProgramEnvironment")]
    public class StartTests
    {
        /// <summary>An earlier run: the host in a process of its own on the data folder, typed the commands.</summary>
        private static void RunBefore(string dataFolder, params string[] commands)
        {
            // Starts Host.dll from the test output folder under dotnet, with its input and output
            // redirected and PROGRAM_DATA pointing at the given folder.
            var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Host.dll"));
            start.Environment["PROGRAM_DATA"] = dataFolder;
            using (Process process = Process.Start(start))
            {
                // One command per line, with "quit" added last so that the host exits; without it
                // the host's output would never end and ReadToEnd would not return.
                process.StandardInput.Write(string.Join("\n", commands.Append("quit")) + "\n");
                // Reading all output before WaitForExit keeps a full output pipe from holding up
                // the process.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // Any "not reached" in the output fails the earlier run.
                Assert.DoesNotContain("not reached", output);
            }
        }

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
                // The Script stage sets its global "done" to 7 in Run, so the battery log can show
                // that the script actually ran.
                host.Do("click continueButton", "click newBatteryButton",
                    "click addSpecialButton", "select typeDropdown Instructions", "type Body Hello there", "click submitButton",
                    "click addSpecialButton", "select typeDropdown Script",
                    "type Script/Script global int done = 0; void Run() { done = 7; }", "click submitButton",
                    "type batteryNameInputField Walk", "click saveButton", "click OK", "click runButton", "wait 1");

                Assert.Contains(host.Screen, line => line == "[Text] InstructionsScene/bodyText \"Hello there\"");
                host.Do("click continueButton", "wait 1");

                Assert.True(System.IO.File.Exists(System.IO.Path.Combine(host.DataFolder, "Batteries", "Walk.json")));
                // The "_Battery_" log has one line per stage, with the task name and its data,
                // which the two checks below match.
                string[] log = host.Log("_Battery_");
                Assert.Contains(log, line => line.Contains("\"Task\":\"Instructions\"") && line.Contains("Hello there"));
                Assert.Contains(log, line => line.Contains("\"Task\":\"Script\"") && line.Contains("\"done\":7"));
                Assert.Contains(host.Screen, line => line.StartsWith("[Button] BatteryEditorScene/runButton"));
            }
        }

        [Fact]
        public void ABatterySavedInOneRunIsListedByManageInTheNextAndRuns()
        {
            using (var host = new HostSession())
            {
                RunBefore(host.DataFolder, "click continueButton", "click newBatteryButton",
                    "click addSpecialButton", "select typeDropdown Instructions", "type Body Saved before", "click submitButton",
                    "type batteryNameInputField Earlier", "click saveButton", "click OK");

                // Restart opens a new host on the same data folder, so "Earlier" can only come
                // from the earlier process's save.
                host.Restart().Do("click continueButton", "click manageButton", "wait 0.5", "click Earlier", "click openButton", "wait 0.5",
                    "click runButton", "wait 0.5");
                Assert.Contains(host.Screen, line => line == "[Text] InstructionsScene/bodyText \"Saved before\"");
            }
        }

        [Fact]
        public void AStageAddedInTheEditorRunsItsRowsWithTheValuesShown()
        {
            using (var host = new HostSession())
            {
                host.Do("click continueButton", "click newBatteryButton", "click addSpecialButton", "select typeDropdown Cancellation Task",
                    "select Stim Set Letters");
                // With Letters chosen, the mixed block length shows its value of 210 before the
                // stage is submitted.
                Assert.Contains(host.Screen, line => line.EndsWith("/Mixed Block Length \"210\""));
                host.Do("click submitButton", "click runButton", "wait 1");

                // Each row's targets (a, b, c) tapped as the screen shows them, through the practice to the first assessment row's end.
                string[] rows = new string[0];
                // At most 50 steps, stopping as soon as the cancellation log holds a Row event.
                for (int step = 0; step < 50 && rows.Length == 0; step++)
                {
                    if (host.Shows("[Button] D2/assessmentPanel/D2Row/nextButton"))
                    {
                        // Picks each row element whose text is a, b or c, clicks its button by the
                        // captured path, then clicks next.
                        host.Do(host.Screen.Select(l => Regex.Match(l, "^\\[Text\\] D2/assessmentPanel/D2Row/(d2Button\\(Clone\\)#[0-9]+)/textElement \"[abc]\"$"))
                            .Where(m => m.Success).Select(m => "click " + m.Groups[1].Value).Append("click nextButton").ToArray());
                    }
                    else
                    {
                        // Outside a row, the menu's Continue moves on if shown; otherwise play
                        // starts the next part.
                        host.Do(host.Shows("[Button] D2/menuButton \"Continue\"") ? "click menuButton" : "click playButton");
                    }
                    host.Do("wait 1.2");
                    rows = host.Log("CancellationLog_").Where(line => line.Contains("\"Event\":\"Row\"")).ToArray();
                }
                Assert.Single(rows);
                // The one row logged has no misses, since every target shown was clicked.
                Assert.Contains("\"misses\":0", rows[0]);
            }
        }
    }
}
