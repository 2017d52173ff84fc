/*
 * Runs each auditory task as a one-assessment battery named Tone and checks what it logs.
 * Configure sets up a task, algorithm or stimulus with its defaults and then applies the test's
 * values, and Stage wraps the task and its stimuli in a LocalAssessmentStageInfo. The host runs
 * that stage while Do supplies taps, holds and drags. Each test reads the right answer from
 * private fields of the running engine through Engine, so it can give one right and one wrong
 * response. Field pulls one JSON value from each trial line of the _Tone_ log, and AssertResult
 * checks the battery log and the return to the editor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using RALNOFEN.Artemis.Stimuli;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms.FixedCollection;
using RALNOFEN.Parameters.Algorithms.FixedPresentation;
using Stimuli;
using Stimuli.FM;
using Stimuli.Tasks;
using Xunit;

namespace Program.Tests.Jobs
{
    // The auditory assessments, each a local assessment stage run in a battery from the battery editor.
    [Collection("ProgramEnvironment")]
    public class AuditoryJobTests : IClassFixture<ModuleServer>
    {
        /// <summary>
        /// One server shared by the whole class, taken from the class fixture; Download points the
        /// program at its Address.
        /// </summary>
        private readonly ModuleServer server;

        public AuditoryJobTests(ModuleServer server)
        {
            this.server = server;
        }

        [Fact]
        public void YesNoTakesAYesAndANoIntoTheTrialLogAndCountsTheTrials()
        {
            using (var host = new HostSession())
            {
                var task = Configure(new YesNoTask(), t =>
                {
                    // Two fixed presentations: one answered yes, one answered no.
                    t.Algorithm = Fixed(2);
                    t.TrialCountKey = "trials";
                });
                host.RunBattery("YesNo", Stage("Tone", task, new FrequencyModulationStimulus()));
                host.Do("click continueButton", "wait 3");
                // Neither the lapse question nor an error shows while the task runs well.
                Assert.DoesNotContain(host.Screen, line => line.Contains("engagement") || line.Contains("error"));
                host.Do("click yesButton", "wait 3", "click noButton", "wait 2");

                string[] trials = host.Log("_Tone_");
                // The first line of the task log is a header naming the task type; the trial lines
                // follow it.
                Assert.Contains("\"TaskType\":\"YesNo\"", trials[0]);
                // Yes is logged as 1 and no as 0, both as raw JSON numbers.
                Assert.Equal(new[] { "1", "0" }, Field(trials.Skip(1), "Response"));
                AssertResult(host, "\"trials\":2");
            }
        }

        [Fact]
        public void OpenIntervalCountsAPressBeforeTheSoundAsAFalseAlarm()
        {
            using (var host = new HostSession())
            {
                var task = Configure(new OpenIntervalTask(), t =>
                {
                    t.Algorithm = Fixed(1);
                    // Equal bounds fix the wait before the sound at 1000 instead of drawing it at
                    // random.
                    t.PreStimulusIntervalMin = t.PreStimulusIntervalMax = 1000;
                    t.FalseAlarmCountKey = "falseAlarms";
                });
                host.RunBattery("OpenInterval", Stage("Tone", task, new FrequencyModulationStimulus()));
                host.Do("click continueButton", "wait 0.2");
                Assert.DoesNotContain(host.Screen, line => line.Contains("engagement") || line.Contains("error"));
                // The first press, 0.2 after continuing, falls inside that wait; the second comes
                // after the sound has played.
                host.Do("click taskButton", "wait 1.5", "click taskButton", "wait 2");

                // The early press is logged as an incorrect line, before the trial's correct one.
                Assert.Equal(new[] { "false", "true" }, Field(host.Log("_Tone_").Skip(1), "Correct"));
                // Only the early press counts as a false alarm.
                AssertResult(host, "\"falseAlarms\":1");
            }
        }

        [Fact]
        public void CustomSelectionAveragesTheChosenButtons()
        {
            using (var host = new HostSession())
            {
                var task = Configure(new CustomSelectionTask(), t =>
                {
                    t.Algorithm = Configure(new FixedCollectionAlgorithm(), a => a.ResponseCount = 2);
                    (t.Button1Text, t.Button2Text, t.Button3Text, t.Button4Text) = ("Soft", "Fine", "Loud", "Too loud");
                    t.AverageResponseKey = "average";
                });
                host.RunBattery("CustomSelection", Stage("Tone", task, new FrequencyModulationStimulus()));
                host.Do("click continueButton", "wait 3", "click button2", "wait 3", "click button4", "wait 2");

                Assert.Equal(new[] { "2", "4" }, Field(host.Log("_Tone_").Skip(1), "Response"));
                // The mean of buttons 2 and 4 is (2 + 4) / 2 = 3.
                AssertResult(host, "\"average\":3");
            }
        }

        [Fact]
        public void DialLogsTheStepsPlayedAndSubmitted()
        {
            using (var host = new HostSession())
            {
                var task = Configure(new DialTask(), t =>
                {
                    t.Algorithm = Configure(new FixedCollectionAlgorithm(), a => a.ResponseCount = 2);
                    t.OutputStepValueKey = "step";
                });
                host.RunBattery("Dial", Stage("Tone", task, new FrequencyModulationStimulus()));
                // The first answer turned right by holding the rotate button for a second (90 degrees, five steps of 18)
                // and heard there; the second left untouched. The output is the answers' mean.
                host.Do("click continueButton", "wait 3", "hold rotateRightButton 1", "wait 2", "click submitButton", "wait 3", "click submitButton", "wait 2");

                string[] trials = host.Log("_Tone_").Skip(1).ToArray();
                Assert.Equal(new[] { "0", "1" }, Field(trials, "Trial"));
                // Each trial's PresentationSteps is an array whose last element is the step
                // submitted: 5 after the hold, 0 when untouched.
                Assert.Equal(new[] { "5", "0" }, Field(trials, "PresentationSteps").Select(steps => JsonDocument.Parse(steps).RootElement.EnumerateArray().Last().GetRawText()));
                // The output is the mean of the two answers, (5 + 0) / 2 = 2.5.
                AssertResult(host, "\"step\":2.5");
            }
        }

        [Fact]
        public void QAAQMarksTheChosenIntervalRightOrWrong()
        {
            using (var host = new HostSession())
            {
                var task = Configure(new QAAQTask(), t => t.Algorithm = Fixed(2));
                host.RunBattery("QAAQ", Stage("Tone", task, new FrequencyModulationStimulus()));
                // Each trial plays its four intervals before the two alternatives take a tap: the right one, then the other.
                host.Do("click continueButton", "wait 8");
                // targetTrial is read after the intervals have played and names the alternative
                // holding the target, so tapping that one gives a right answer.
                host.Do(Engine("QAAQTaskEngine", "targetTrial").ToString() == "Alt1" ? "click alt1Button" : "click alt2Button", "wait 8");
                // Read again for the second trial and answered with the other button, which gives
                // a wrong answer.
                host.Do(Engine("QAAQTaskEngine", "targetTrial").ToString() == "Alt1" ? "click alt2Button" : "click alt1Button", "wait 2");

                Assert.Equal(new[] { "true", "false" }, Field(host.Log("_Tone_").Skip(1), "CorrectResponse"));
                AssertResult(host, "\"Task\":\"Tone\"");
            }
        }

        [Fact]
        public void ReabxSwipeSortsTheCardsToTargetOrStandard()
        {
            using (var host = new HostSession())
            {
                var task = Configure(new Stimuli.REABXTask.REABXTask(), t =>
                {
                    t.Algorithm = Fixed(1);
                    t.TrialsPerBlock = 2;
                    t.TargetsPerBlock = 1;
                    t.ShowTargetCue = t.ShowStandardCue = Stimuli.REABXTask.PrecursorDisplay.Never;
                });
                host.RunBattery("Reabx", Stage("Tone", task, new FrequencyModulationStimulus()));
                // The target's side is on the right: the first card goes where it belongs, the second the other way.
                host.Do("click continueButton", "wait 3");
                // stimTarget says whether the current card is the target. A drag to the right
                // sorts it as a target, a drag to the left as a standard.
                host.Do((bool)Engine("SwipeTaskEngine", "stimTarget") ? "drag stimulusContainer 100 0" : "drag stimulusContainer -100 0", "wait 3");
                // The same check, swiped the opposite way, gives the wrong answer.
                host.Do((bool)Engine("SwipeTaskEngine", "stimTarget") ? "drag stimulusContainer -100 0" : "drag stimulusContainer 100 0", "wait 2");

                Assert.Equal(new[] { "true", "false" }, Field(host.Log("_Tone_").Skip(1), "CorrectResponse"));
                AssertResult(host, "\"Task\":\"Tone\"");
            }
        }

        [Fact]
        public void DigitSequenceChecksTheTypedDigitsAgainstThoseHeard()
        {
            using (var host = new HostSession())
            {
                // Fetches the digits module from the shared server before the battery runs.
                Download(host, "digitsButtonEnglish");
                var task = Configure(new Stimuli.DigitSequence.DigitSequenceTask(), t => t.Algorithm = Fixed(2));
                host.RunBattery("Digits", Stage("Tone", task, new Stimuli.DigitSequence.DigitSequenceStimulus()));
                host.Do("click continueButton", "wait 5");
                // The digits heard, then the same with the first one changed.
                int[] heard = Heard();
                host.Do(heard.Select(d => "click " + d).Append("click submitButton").Append("wait 5").ToArray());
                heard = Heard();
                // Adding 1 modulo 10 always changes the digit, and 9 becomes 0.
                heard[0] = (heard[0] + 1) % 10;
                host.Do(heard.Select(d => "click " + d).Append("click submitButton").Append("wait 2").ToArray());

                Assert.Equal(new[] { "true", "false" }, Field(host.Log("_Tone_").Skip(1), "CorrectResponse"));
                AssertResult(host, "\"Task\":\"Tone\"");
            }

            // The renderer's sequence for the trial now playing, read from the engine's private
            // field.
            int[] Heard() => ((Stimuli.DigitSequence.DigitSequenceRenderer)Engine("DigitSequenceEngine", "digitSequenceRenderer")).GetSequence().ToArray();
        }

        [Fact]
        public void DichoticSentencesCheckBothSentencesNamed()
        {
            using (var host = new HostSession())
            {
                Download(host, "dsiEnglishButton");
                var task = Configure(new DichoticSentencesTask(), t => t.Algorithm = Fixed(2));
                host.RunBattery("Dichotic", Stage("Tone", task, new Stimuli.DichoticSentences.DichoticSentencesStimulus()));
                host.Do("click continueButton", "wait 5");
                // Both sentences heard, then one of them and one not heard.
                int[] heard = Heard();
                // Naming both sentences that were heard is the right answer.
                host.Do("click sentenceButton" + heard[0], "click sentenceButton" + heard[1], "wait 5");
                heard = Heard();
                // The lowest of the six sentence indices 0 to 5 that was not heard in this trial.
                int other = Enumerable.Range(0, 6).First(i => !heard.Contains(i));
                host.Do("click sentenceButton" + heard[0], "click sentenceButton" + other, "wait 2");

                Assert.Equal(new[] { "true", "false" }, Field(host.Log("_Tone_").Skip(1), "CorrectResponse"));
                AssertResult(host, "\"Task\":\"Tone\"");
            }

            int[] Heard() => ((Stimuli.DichoticSentences.DichoticSentencesRenderer)Engine("DichoticSentencesTaskEngine", "dichoticSentencesStim")).GetTargets().ToArray();
        }

        [Fact]
        public void CrmGridMarksTheTargetsColorAndNumberRightOrWrong()
        {
            using (var host = new HostSession())
            {
                Download(host, "englishTalkerButton");
                var task = Configure(new CRMGridTask(), t => t.Algorithm = Fixed(2));
                host.RunBattery("CRM", CrmStage(task));
                // The target's color and number, then the target's number in the next color.
                host.Do("click continueButton", "wait 3", "click goButton", "wait 3");
                // No rows off: the target's own color and number.
                host.Do("click " + CrmButton(0), "wait 3");
                // One row on: the target's number in the next color, which is a wrong answer.
                host.Do("click " + CrmButton(1), "wait 2");

                string[] trials = host.Log("_Tone_").Skip(1).ToArray();
                Assert.Equal(new[] { "true", "false" }, Field(trials, "CorrectResponse"));
                // Each trial the maskers draw callsigns anew, neither the target's nor each other's.
                string[][] callsigns = new[] { "TargetInfo", "MaskerAInfo", "MaskerBInfo" }
                    .Select(track => Field(trials, track).Select(info => JsonDocument.Parse(info).RootElement.GetProperty("callsign").GetString()).ToArray()).ToArray();
                Assert.All(new[] { 0, 1 }, trial => Assert.Equal(3, callsigns.Select(c => c[trial]).Distinct().Count()));
                AssertResult(host, "\"Task\":\"Tone\"");
            }
        }

        [Fact]
        public void PipesTurnsThePipeOfTheWordsHeardAndLogsEachTap()
        {
            using (var host = new HostSession())
            {
                Download(host, "englishTalkerButton");
                var task = Configure(new CRMPipesTask(), t => t.Algorithm = Fixed(2));
                host.RunBattery("Pipes", CrmStage(task));
                // Listen, tap the pipe of the color and number heard; listen again, tap one not heard.
                host.Do("click continueButton", "wait 3", "click listenButton", "wait 3");
                // correctButton holds the cell of the color and number heard.
                Tap(host, "PipesTaskEngine", (int)Engine("PipesTaskEngine", "correctButton"));
                host.Do("wait 1", "click listenButton", "wait 3");
                // incorrectButton0 holds a cell that the words did not name.
                Tap(host, "PipesTaskEngine", (int)Engine("PipesTaskEngine", "incorrectButton0"));
                host.Do("wait 1");

                // The grid goes on until solved; the two trials done, the algorithm's end is logged.
                string[] log = host.Log("_Tone_");
                // Keeps only the trial events, since the grid writes its other events to the same
                // log.
                string[] trials = log.Where(line => line.Contains("\"EventType\":\"Trial\"")).ToArray();
                Assert.Equal(new[] { "true", "false" }, Field(trials, "CorrectResponse"));
                // The first tap, the right one, picked the target's color.
                Assert.Equal(Field(trials, "TargetColor")[0], Field(trials, "ResponseColor")[0]);
                // The last event line in the log is the algorithm's end after its two trials.
                Assert.StartsWith("{\"EventType\":\"AlgorithmComplete\"", log.Last(line => line.StartsWith("{\"EventType\"", StringComparison.Ordinal)));
            }
        }

        [Fact]
        public void SpaceRaceLogsTheTrialsAndTheRaceWonOnTheShortBoard()
        {
            using (var host = new HostSession())
            {
                Download(host, "englishTalkerButton");
                // One race on the scene's short board, no tutorial race, no distractions.
                var task = Configure(new SpaceRacePipesTask(), t =>
                {
                    t.Algorithm = Fixed(2);
                    t.NumberOfRaces = 1;
                    t.SeparatedBoards = t.TutorialRace = false;
                });
                host.RunBattery("SpaceRace", CrmStage(task));
                // Listen, tap the pipe heard; listen again, tap one not heard.
                host.Do("click continueButton", "wait 3", "click listenButton", "wait 3");
                Tap(host, "SpaceRaceEngine", (int)Engine("SpaceRaceEngine", "correctButton"));
                host.Do("wait 1", "click listenButton", "wait 3");
                Tap(host, "SpaceRaceEngine", (int)Engine("SpaceRaceEngine", "incorrectButton0"));
                // Four more heard right fill the boost; boosted, the path shows and its pipes turn until the fuel flows.
                for (int trial = 2; trial < 6; trial++)
                {
                    host.Do("wait 1", "click listenButton", "wait 3");
                    Tap(host, "SpaceRaceEngine", (int)Engine("SpaceRaceEngine", "correctButton"));
                }
                host.Do("wait 2", "click solveButton", "wait 4");
                var grid = (Stimuli.Pipes.SpaceRacePipeGrid)Engine("SpaceRaceEngine", "pipeGrid");
                // Makes at most 20 taps, each on the first path cell not yet turned correct, and
                // stops once the engine has left the scene.
                for (int tap = 0; tap < 20 && Racing(); tap++)
                {
                    Tap(host, "SpaceRaceEngine", Enumerable.Range(0, grid.CellCorrect.Length).First(i => grid.CellCorrect[i] && grid.CellState[i] != Stimuli.Pipes.SpaceRacePipeState.Correct));
                    host.Do("wait 1");
                }
                host.Do("wait 2");

                string[] events = host.Log("_Tone_").Where(line => line.StartsWith("{\"EventType\"", StringComparison.Ordinal)).ToArray();
                // The first four events are the new grid, the two fixed trials, and the
                // algorithm's end.
                Assert.Equal(new[] { "\"NewGrid\"", "\"Trial\"", "\"Trial\"", "\"AlgorithmComplete\"" }, Field(events.Take(4), "EventType"));
                Assert.Equal(new[] { "true", "false" }, Field(events.Skip(1).Take(2), "CorrectResponse"));
                // The new grid's Correct array marks its path cells, and the short board has 8 of
                // them.
                Assert.Equal("8", Field(events.Take(1), "Correct").Select(cells => JsonDocument.Parse(cells).RootElement.EnumerateArray().Count(c => c.GetBoolean()).ToString()).Single());
                // The grid is logged as solved once its path pipes have been turned.
                Assert.Contains(events, line => line.StartsWith("{\"EventType\":\"GridComplete\"", StringComparison.Ordinal) && line.Contains("\"GridSolved\":true"));
                AssertResult(host, "\"Task\":\"Tone\"");
            }

            // The race lasts while a SpaceRaceEngine component sits on any scene root.
            bool Racing() => UnityEngine.StandIn.Player.Roots.Any(r => r.GetComponents<UnityEngine.Component>().OfType<SpaceRaceEngine>().Any());
        }

        /// <summary>A stage of CRM sentences over two others, the target's callsign drawn from all eight for the maskers to draw theirs from the rest.</summary>
        private static LocalAssessmentStageInfo CrmStage(ITaskConfiguration task)
        {
            var crm = new Stimuli.SpatialRelease.SpatialReleasePipesStimulus();
            LocalAssessmentStageInfo stage = Stage("Tone", task, crm);
            ((Stimuli.SpatialRelease.TargetCRMPipesTrack)crm.TargetProperties).CallsignSelection = Configure(new Stimuli.SpatialRelease.CustomRandomCallsign(), c => { });
            return stage;
        }

        /// <summary>The grid button of the target's number, in the target's color moved on by the given rows.</summary>
        private static string CrmButton(int rowsOff)
        {
            var target = ((Stimuli.SpatialRelease.SpatialReleasePipesRenderer)Engine("SpatialReleaseEngine", "spatialReleaseStim")).GetTargetTrackInfo();
            string[] rows = { "blueButtons", "redButtons", "whiteButtons", "greenButtons" };
            // Colors map to rows in this order by value. For example, target color 3 moved on one
            // row gives (3 + 1) % 4 = 0, so blueButtons, followed by the number.
            return rows[((int)target.color + rowsOff) % rows.Length] + (int)target.number;
        }

        /// <summary>
        /// Taps the pipe of a grid cell (the color and number heard), as the screen shows it among the grid's pipes of its
        /// kind: click gridPanel/ukPipe(Clone)#k.
        /// </summary>
        private static void Tap(HostSession host, string engine, int cell)
        {
            // pipeButtons is indexed by cell, and the button's path is the form the screen lines
            // use.
            string path = Host.ProgramHost.PathOf(((UnityEngine.UI.Button[])Engine(engine, "pipeButtons"))[cell].gameObject);
            // The button must be on screen before it is clicked.
            Assert.Contains(host.Screen, line => line.StartsWith("[Button] " + path + " ", StringComparison.Ordinal));
            host.Do("click " + path.Substring(path.IndexOf('/') + 1));
        }

        /// <summary>Downloads a module from the settings screen's modules page, from the stand-in server.</summary>
        private void Download(HostSession host, string button)
        {
            // The server variable is swapped only for the download and is put back afterwards.
            string previous = Environment.GetEnvironmentVariable(RALNOFEN.Web.Web.ServerVariable);
            Environment.SetEnvironmentVariable(RALNOFEN.Web.Web.ServerVariable, server.Address);
            host.Do("click modulesTab", "click " + button);
            var clock = System.Diagnostics.Stopwatch.StartNew();
            // Polls for up to 30 seconds of real time, sleeping 50 ms between short frame waits.
            while (!host.Screen.Any(line => line.Contains("/" + button + " \"Redownload\"")) && clock.Elapsed.TotalSeconds < 30)
            {
                System.Threading.Thread.Sleep(50);
                host.Do("wait 0.05");
            }
            // Restored before the assert, so a failed download does not leave the variable
            // pointing at the shared server.
            Environment.SetEnvironmentVariable(RALNOFEN.Web.Web.ServerVariable, previous);
            Assert.Contains(host.Screen, line => line.Contains("/" + button + " \"Redownload\""));
        }

        /// <summary>The value of a field in each trial line of a log, as written.</summary>
        private static string[] Field(IEnumerable<string> lines, string name)
        {
            // Reads only JSON object lines, skipping the closing LogEnd line. GetRawText keeps the
            // JSON form, so true gives "true", 1 gives "1", and a string keeps its quotes.
            // GetProperty throws when a line lacks the field, so callers must pass lines that all
            // have it.
            return lines.Where(line => line.StartsWith("{\"", StringComparison.Ordinal) && !line.StartsWith("{\"LogEnd", StringComparison.Ordinal))
                .Select(line => JsonDocument.Parse(line).RootElement.GetProperty(name).GetRawText()).ToArray();
        }

        /// <summary>The battery log holds the assessment's entry with the given text, and the editor is back.</summary>
        private static void AssertResult(HostSession host, string text)
        {
            // The assessment's own line in the battery log starts with its Task name, Tone.
            Assert.Contains(host.Log("_Battery_"), line => line.StartsWith("{\"Task\":\"Tone\"", StringComparison.Ordinal) && line.Contains(text));
            Assert.True(host.Shows("[Button] BatteryEditorScene/runButton"));
        }

        /// <summary>A private field of the running engine: what the task screen's sound tells the listener.</summary>
        private static object Engine(string engine, string field)
        {
            // The given name must equal the full name of exactly one type in the program's
            // assembly.
            Type type = typeof(MenuManager).Assembly.GetTypes().Single(t => t.FullName == engine);
            // Exactly one component of that type must sit on a scene root; children of the roots
            // are not searched.
            object panel = UnityEngine.StandIn.Player.Roots.SelectMany(r => r.GetComponents<UnityEngine.Component>()).Single(type.IsInstanceOfType);
            // Reads a non-public instance field by name at the moment of the call, so each test
            // reads it while the trial it answers is playing.
            return panel.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(panel);
        }

        private static T Configure<T>(T configuration, Action<T> set) where T : IPropertyGroup
        {
            // Defaults are applied first, so the values from set override them.
            configuration.InitializeProperties();
            set(configuration);
            return configuration;
        }

        /// <summary>
        /// A fixed-presentation algorithm with the given number of trials.
        /// </summary>
        private static FixedPresentationAlgorithm Fixed(int trials) => Configure(new FixedPresentationAlgorithm(), a => a.TrialCount = trials);

        /// <summary>A local assessment stage of the task, playing the stimuli.</summary>
        private static LocalAssessmentStageInfo Stage(string name, ITaskConfiguration task, params StimulusBase[] stimuli)
        {
            var assessment = new AssessmentInfo();
            assessment.InitializeProperties();
            assessment.Name = name;
            assessment.TaskConfiguration = task;
            foreach (StimulusBase stimulus in stimuli)
            {
                // Each stimulus gets its defaults before it joins the collection.
                stimulus.InitializeProperties();
                assessment.StimulusCollection.Stimuli.Add(stimulus);
            }
            // Called only after the task and every stimulus are in place.
            assessment.BuildPartialPropertyGroup();
            return new LocalAssessmentStageInfo(assessment);
        }
    }
}
