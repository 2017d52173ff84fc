
/*
 * Runs batteries built from stages in a HostSession and checks the flow between them through the
 * texts on screen and the lines the battery writes to its "_Battery_" log. Every stage is made by
 * Stage, which fills in defaults with InitializeProperties before applying the test's own values;
 * Script and Configuration build scripts and configurations the same way. A test drives the run
 * with host.Do commands (clicks, typing, selecting and waits in seconds), then reads one task's
 * log line through Entry. The class belongs to the "ProgramEnvironment" xUnit collection, so it
 * does not run in parallel with the other classes in that collection.
 */
using System;
using System.IO;
using System.Linq;
using RALNOFEN.Parameters;
using Stimuli;
using Xunit;

namespace Program.Tests.Jobs
{
    // The battery flow: the screens a battery opens between its tasks (instructions, break, input, survey, report) and
    // the stages its runner does in place (script, configuration, progress, sub-batteries, server battery).
    [Collection("ProgramEnvironment")]
    public class BatteryFlowJobTests
    {
        /// <summary>
        /// Builds a stage of type T with its defaults first and the caller's settings after, so set
        /// can override any default.
        /// </summary>
        private static T Stage<T>(Action<T> set) where T : BatteryStageInfo, new()
        {
            var stage = new T();
            // Defaults are filled in before set runs, so the test's values are applied last.
            stage.InitializeProperties();
            set(stage);
            return stage;
        }

        private static ScriptStageInfo Script(string label, string script) =>
            Stage<ScriptStageInfo>(s => { s.StageLabel = label; s.ScriptText = script; });

        /// <summary>
        /// Builds the options of one configuration type T in the same order as Stage, then wraps
        /// them as the BatteryStageConfiguration of a ConfigurationStageInfo.
        /// </summary>
        private static ConfigurationStageInfo Configuration<T>(Action<T> set) where T : CommonPropertyGroup, IBatteryStageConfiguration, new()
        {
            var options = new T();
            options.InitializeProperties();
            set(options);
            return Stage<ConfigurationStageInfo>(s => s.BatteryStageConfiguration = options);
        }

        // A screen to end on: a battery of inline stages only is refused as having no rendered stage.
        private static InstructionsStageInfo Finish() => Stage<InstructionsStageInfo>(s => s.InstructionsText = "The end.");

        /// <summary>
        /// Matches the raw JSON text of the "_Battery_" log; Single throws, failing the test, if
        /// the task wrote no line or more than one.
        /// </summary>
        private static string Entry(HostSession host, string task) =>
            host.Log("_Battery_").Single(line => line.Contains($"\"Task\":\"{task}\""));

        [Fact]
        public void InstructionsWaitForContinueAndABreakEndsOnlyOnceConfirmedOrOver()
        {
            using (var host = new HostSession())
            {
                // The break lasts 3 s, does not end by itself, and may be skipped.
                host.RunBattery("Rest",
                    Stage<InstructionsStageInfo>(s => { s.HeaderText = "Welcome"; s.InstructionsText = "Tap continue."; }),
                    Stage<BreakStageInfo>(s => { s.BreakText = "Rest now"; s.BreakDuration = 3; s.AutomaticallyEndBreak = false; s.AllowSkipBreak = true; }));
                Assert.True(host.Shows("[Text] InstructionsScene/bodyText \"Tap continue.\""));

                // Clicking skip during the break first asks for confirmation.
                host.Do("click continueButton", "click skipBreakButton");
                Assert.True(host.Shows("[Text] Main/modalDialog/Title \"Confirm Skip\""));
                // Declining keeps the break going, and after 3 s it is still shown because it does
                // not end automatically.
                host.Do("click No", "wait 3");
                Assert.True(host.Shows("[Text] BreakScene/breakText \"Rest now\""));
                // Once the time is over, the skip button reads Continue.
                Assert.True(host.Shows("[Button] BreakScene/skipBreakButton \"Continue\""));

                // At this point the same button ends the break with no dialog, and the battery
                // returns to the editor.
                host.Do("click skipBreakButton", "wait 0.5");
                Assert.Contains("Tap continue.", Entry(host, "Instructions"));
                Assert.True(host.Shows("[Button] BatteryEditorScene/runButton"));
            }
        }

        [Fact]
        public void ScriptsShareTheirGlobalsAndAScriptErrorOpensAnErrorBreakAfterWhichTheBatteryGoesOn()
        {
            using (var host = new HostSession())
            {
                // Count leaves attempts at 1 + 2 = 3, and Check reads it through extern, so 3 >= 3
                // sets enough to true; Broken divides by zero between them.
                host.RunBattery("Scripts",
                    Script("Count", "global int attempts = 1;\nvoid Run()\n{\n    attempts += 2;\n}"),
                    Script("Broken", "global int ratio = 0;\nvoid Run()\n{\n    int zero = 0;\n    ratio = 10 / zero;\n}"),
                    Script("Check", "extern int attempts;\nglobal bool enough;\nvoid Run()\n{\n    enough = attempts >= 3;\n}"));
                // The failing script's error is shown as a break screen rather than stopping the
                // run.
                Assert.True(host.Shows("[Text] BreakScene/breakText \"Script Runtime Error: Battery stage \"Broken\" failed with error: Division by zero.\""));

                // This skip is confirmed with Yes, after which Check still runs.
                host.Do("click skipBreakButton", "click Yes", "wait 0.5");
                Assert.Contains("\"attempts\":3", Entry(host, "Count"));
                Assert.Contains("\"enough\":true", Entry(host, "Check"));
                // A stage that fails writes no log entry.
                Assert.DoesNotContain(host.Log("_Battery_"), line => line.Contains("\"Task\":\"Broken\""));
            }
        }

        [Fact]
        public void InputRefusesAValueOfTheWrongTypeThenSetsTheBatteryVariables()
        {
            using (var host = new HostSession())
            {
                var input = Stage<InputStageInfo>(s => s.HeaderText = "About you");
                input.AddElement(new InputStageElement("Age", typeof(string), "age"));
                input.AddElement(new InputStageElement("Name", typeof(string), "name"));
                // Greet reads both input values as battery variables through extern.
                host.RunBattery("Ask", input,
                    Script("Greet", "extern int age;\nextern string name;\nglobal int nextAge;\nvoid Run()\n{\n    nextAge = age + 1;\n}"));

                // "forty" is refused on submit, and the input stays on screen for another try.
                host.Do("type age forty", "type name Ann", "click submitButton");
                Assert.True(host.Shows("[Text] Main/modalDialog/Message \"\"Age\" needs a value of type Int32.\""));

                host.Do("click OK", "type age 40", "click submitButton", "wait 0.5");
                // With age 40, Greet sets nextAge to 40 + 1 = 41; the logged context holds the
                // inputs and the script's global together.
                Assert.Contains("\"ScriptContext\":{\"age\":40,\"name\":\"Ann\",\"nextAge\":41}", Entry(host, "Greet"));
            }
        }

        [Fact]
        public void SurveyRefusesAnUnansweredQuestionThenLogsTheAnswers()
        {
            using (var host = new HostSession())
            {
                var survey = Stage<SurveyStageInfo>(s => s.StageLabel = "Habits");
                // A question's answers are one string split at ';', so this question offers 0, 1
                // and 2+.
                survey.Questions.Add(new SurveyQuestionElement { QuestionText = "Do you sleep well", Answers = "Yes;No" });
                survey.Questions.Add(new SurveyQuestionElement { QuestionText = "Coffee a day", Answers = "0;1;2+" });
                host.RunBattery("Habits", survey);

                // Only the first question is answered, so the submit is refused.
                host.Do("select Do you sleep well No", "click submitButton");
                Assert.True(host.Shows("[Text] Main/modalDialog/Message \"Please answer every question.\""));

                host.Do("click OK", "select Coffee a day 2+", "click submitButton", "wait 0.5");
                // Data maps each question's text to the answer chosen for it, in question order.
                Assert.Contains("\"Data\":{\"Do you sleep well\":\"No\",\"Coffee a day\":\"2+\"}", Entry(host, "Habits"));
            }
        }

        [Fact]
        public void AReportShowsTheVariablesAScriptSet()
        {
            using (var host = new HostSession())
            {
                var report = Stage<ReportStageInfo>(s => s.HeaderText = "Your results");
                // Each element shows its label and the battery variable named by Key, as "Label:
                // value".
                report.Elements.Add(new ReportStageElement { LabelText = "Score", Key = "score" });
                report.Elements.Add(new ReportStageElement { LabelText = "Level", Key = "level" });
                host.RunBattery("Results",
                    Script("Score", "global int score = 0;\nglobal string level = \"\";\nvoid Run()\n{\n    score = 17;\n    level = \"high\";\n}"),
                    report);

                // Score set score and level before the report opened, and each element is found on
                // screen under its Key.
                Assert.True(host.Shows("[Text] ReportScene/elementArea/score \"Score: 17\""));
                Assert.True(host.Shows("[Text] ReportScene/elementArea/level \"Level: high\""));
                // Continue closes the report and, with it, the battery.
                host.Do("click continueButton", "wait 0.5");
                Assert.True(host.Shows("[Button] BatteryEditorScene/runButton"));
            }
        }

        [Fact]
        public void AConfigurationStageSetsTheTextsOfTheBreaksAfterIt()
        {
            using (var host = new HostSession())
            {
                // The configuration stage sits between two breaks that set no texts of their own.
                host.RunBattery("Configured",
                    Stage<BreakStageInfo>(s => { s.BreakDuration = 2; s.AllowSkipBreak = true; }),
                    Configuration<BreakPanelUI.ConfigurationOptions>(o => { o.BreakText = "Stretch your legs"; o.SkipBreakText = "Move on"; }),
                    Stage<BreakStageInfo>(s => { s.BreakDuration = 2; s.AllowSkipBreak = true; }));
                // The first break comes before the configuration and shows the default texts.
                Assert.True(host.Shows("[Text] BreakScene/breakText \"Take a break\""));
                Assert.True(host.Shows("[Button] BreakScene/skipBreakButton \"Skip Break\""));

                // 2.5 s outlasts the first break's 2 s, so it ends on its own and the second break
                // opens with the configured texts.
                host.Do("wait 2.5");
                Assert.True(host.Shows("[Text] BreakScene/breakText \"Stretch your legs\""));
                Assert.True(host.Shows("[Button] BreakScene/skipBreakButton \"Move on\""));
            }
        }

        [Fact]
        public void IncrementProgressAddsToTheProgressVariableOnceAProgressConfigurationIsSet()
        {
            using (var host = new HostSession())
            {
                // The first increment of 5 comes before any progress configuration and is not
                // counted; once MaxProgress is 4, the increments 1 + 2 give 3, under the maximum.
                host.RunBattery("Progress",
                    Stage<IncrementProgressStageInfo>(s => s.IncrementBy = 5),
                    Configuration<ProgressConfigurationOptions>(o => o.MaxProgress = 4),
                    Stage<IncrementProgressStageInfo>(s => s.IncrementBy = 1),
                    Stage<IncrementProgressStageInfo>(s => s.IncrementBy = 2),
                    Script("Seen", "extern double progress;\nglobal double seen = 0;\nvoid Run()\n{\n    seen = progress;\n}"),
                    Finish());

                // Seen copies progress into seen, so the log shows both as 3.
                Assert.Contains("\"ScriptContext\":{\"progress\":3,\"seen\":3}", Entry(host, "Seen"));
            }
        }

        [Fact]
        public void ASubBatteryRunsInPlaceAndAConditionalOneRunsWhileItsScriptSaysSo()
        {
            using (var host = new HostSession())
            {
                // Saves Inner so that the sub-battery stages can load it by its name; the test
                // expects a new save.
                Assert.Equal(SaveDataResult.SavedNew, Serialization.BatterySerialization.AddBattery(new BatteryInfo("Inner", "",
                    new BatteryStageInfo[] { Script("Inside", "global int inside = 0;\nvoid Run()\n{\n    inside++;\n}") })));
                host.RunBattery("Outer",
                    Stage<SubBatteryStageInfo>(s => s.BatteryName = "Inner"),
                    Stage<ConditionalSubBatteryStageInfo>(s =>
                    {
                        s.BatteryName = "Inner";
                        s.LoopBattery = true;
                        // RunBattery is asked before each round: rounds++ makes 1 and 2, which
                        // return true, then 3, which returns false and ends the loop.
                        s.ScriptText = "global int rounds = 0;\nbool RunBattery()\n{\n    rounds++;\n    return rounds <= 2;\n}";
                    }),
                    Script("After", "extern int rounds;\nvoid Run()\n{\n}"),
                    Finish());

                // The inner battery runs once in place, then twice in the loop, whose third round skips it.
                string[] contexts = host.Log("_Battery_").Where(line => line.Contains("\"ScriptContext\":"))
                    .Select(line => line.Substring(line.IndexOf("\"ScriptContext\":", StringComparison.Ordinal) + 16)).ToArray();
                // Each slice starts after the 16 characters of "ScriptContext": and keeps the
                // closing braces of the log line. inside grows from 1 to 3 over Inner's three
                // runs, and rounds appears once the condition has run, so these scripts share
                // their globals; After logs the final state.
                Assert.Equal(new[] { "{\"inside\":1}}}", "{\"inside\":2,\"rounds\":1}}}", "{\"inside\":3,\"rounds\":2}}}", "{\"inside\":3,\"rounds\":3}}}" },
                    contexts);
            }
        }

        [Fact]
        public void AServerBatteryStagePostsTheStudyResultsAndRunsTheBatteryTheServerReturns()
        {
            // Kept so the finally block can restore the process-wide variable; restoring null
            // removes it.
            string previousServer = Environment.GetEnvironmentVariable("PROGRAM_SERVER");
            using (var server = new ModuleServer())
            using (var host = new HostSession())
            {
                // Points the program at the local ModuleServer for this run.
                Environment.SetEnvironmentVariable("PROGRAM_SERVER", server.Address);
                try
                {
                    host.RunBattery("Study",
                        Stage<ServerBatteryStageInfo>(s => s.StudyName = "FlowStudy"),
                        Stage<InstructionsStageInfo>(s => s.InstructionsText = "Back in the battery."));
                    // The reply comes over the network, on real time: the frames run until it has been handled.
                    DateTime deadline = DateTime.UtcNow.AddSeconds(10);
                    // Stops when the instructions body appears or after 10 s; if it never appears,
                    // the assertion below fails.
                    while (!host.Shows("[Text] InstructionsScene/bodyText") && DateTime.UtcNow < deadline)
                    {
                        host.Do("wait 0.1");
                    }

                    Assert.True(host.Shows("[Text] InstructionsScene/bodyText \"Back in the battery.\""));
                    // Served is a task of the battery the server returned, and it is logged in
                    // this battery's log.
                    Assert.Contains("\"ScriptContext\":{\"served\":1}", Entry(host, "Served"));
                    // Single: the stage posted exactly one request, which the server saved as a
                    // file under posted.
                    string posted = Directory.GetFiles(Path.Combine(server.Root, "posted")).Single();
                    // Checks the request by the name it was saved under and by its body, which
                    // carries the study name.
                    Assert.EndsWith("POST_api_Battery_ServerBatteryStage_FlowStudy", posted);
                    Assert.Contains("\"StudyName\":\"FlowStudy\"", File.ReadAllText(posted));
                }
                finally
                {
                    // Runs even when an assertion fails, so later tests do not see this server's
                    // address.
                    Environment.SetEnvironmentVariable("PROGRAM_SERVER", previousServer);
                }
            }
        }
    }
}
