/*
 * Runs each cognitive task as a battery stage in a HostSession, plays it by reading screen lines
 * and sending click and wait commands, then checks the task's own log and its entry in the battery
 * log. Stage makes a stage with the editor's defaults and applies the test's changes. PlayThrough,
 * Answer and the loops inside the tests click whatever button is on screen until the editor's run
 * button shows again, and their step limits make a stuck task fail an assertion instead of
 * hanging. Trials, Json and BatteryEntry read log lines as JSON objects. DownloadFaces sets the
 * web server variable only while the ER40 faces download, then returns the local server for the
 * caller's using block to dispose when the test ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using LightJson;
using RALNOFEN.Parameters;
using Stimuli;
using Xunit;

namespace Program.Tests.Jobs
{
    // The cognitive tasks, each a battery stage run from the battery editor.
    [Collection("ProgramEnvironment")]
    public class CognitiveJobTests
    {
        [Fact]
        public void ReadingSpeedShowsTheStoryThreeWordsAPressAndLogsTheWordsPerMinute()
        {
            using (var host = new HostSession())
            {
                // Seven words, shown three to a press: "One two three", "four. Five six",
                // "seven.".
                host.RunBattery("Reading", Stage<ReadingSpeedStageInfo>(s => s.Story = "One two three four. Five six seven."));
                // The first three words show straight away.
                Assert.Contains("[Text] ReadingSpeedScene/storyText \"One two three\"", host.Screen);

                // A press within the delay (250 ms) after a line shows is not taken.
                host.Do("click nextButton", "click nextButton", "wait 0.3", "click nextButton", "wait 0.3", "click nextButton", "wait 0.5");

                // The second click comes too soon after the first and is ignored. The first click
                // moves to the second line, the third to the last line, and the fourth ends the
                // story: three Trial events and an End.
                string[] events = host.Log("ReadingSpeedTaskEvents");
                Assert.Equal(new[] { "One two three", "four. Five six", "seven." },
                    events.Where(l => l.Contains("\"Trial\"")).Select(l => Json(l)["Words"].AsString));
                Assert.Contains(events, l => l.Contains("\"Event\":\"End\""));
                // The battery entry counts all seven words.
                JsonObject entry = BatteryEntry(host, "ReadingSpeed");
                Assert.Equal(7, entry["WordCount"].AsInteger);
                // Only a range is checked, because the rate rests on the time the commands take.
                Assert.InRange(entry["WordsPerMinute"].AsNumber, 250, 350);
                Assert.True(host.Shows("[Button] BatteryEditorScene/runButton"));
            }
        }

        [Fact]
        public void FlankerScoresEachAssessmentTrialByTheMiddleArrowBetweenItsFlankers()
        {
            using (var host = new HostSession())
            {
                // Two assessment rounds per stimulus, without jitter.
                host.RunBattery("Flanker", Stage<FlankerStageInfo>(s => { s.AssessmentRoundsPerStim = 2; s.UsingJitter = false; }));
                // The answer buttons show only in a trial.
                Assert.DoesNotContain(host.Screen, line => Regex.IsMatch(line, "/(left|right)Button "));
                // Each assessment trial as the screen shows it: the middle arrow between two flankers each side, which point
                // its way or the other; the practice answered by the middle arrow, the assessment by the flankers.
                var seen = new List<(string target, bool congruent)>();
                // Set from the play button's label each time it is pressed. Only trials after a
                // "Play" press are recorded.
                bool assessment = false;
                // Up to 600 steps with 0.2 s waits.
                for (int step = 0; step < 600 && !host.Shows("[Button] BatteryEditorScene/runButton"); step++)
                {
                    // The arrow pictures of the image panel, in screen order.
                    string[] arrows = host.Screen.Select(l => Regex.Match(l, "^\\[Image\\] Flanker/taskPanel/imagePanel/\\w+ picture \"(left|right)Arrow\"$"))
                        .Where(m => m.Success).Select(m => m.Groups[1].Value).ToArray();
                    // Five arrows mean a trial is on screen. The middle one, index 2, must also
                    // show as the target image.
                    if (arrows.Length == 5)
                    {
                        Assert.Contains("[Image] Flanker/taskPanel/imagePanel/target picture \"" + arrows[2] + "Arrow\"", host.Screen);
                        if (assessment)
                        {
                            // A trial is congruent when all five arrows point the same way. The
                            // target is recorded as "Left" or "Right", the form the log uses.
                            seen.Add((arrows[2] == "left" ? "Left" : "Right", arrows.All(a => a == arrows[2])));
                        }
                        // In assessment the answer follows the first flanker, so congruent trials
                        // come out right and incongruent ones wrong. In practice the answer
                        // follows the target.
                        host.Do("click " + (assessment ? arrows[0] : arrows[2]) + "Button");
                    }
                    else if (host.Shows("[Button] Flanker/playButton"))
                    {
                        assessment = host.Shows("[Button] Flanker/playButton \"Play\"");
                        host.Do("click playButton");
                    }
                    host.Do("wait 0.2");
                }
                Assert.True(host.Shows("[Button] BatteryEditorScene/runButton"), "the task did not end:\n" + string.Join("\n", host.Screen));

                // The log's trials must match the recorded ones in order: target, problem type,
                // and correct exactly when congruent.
                JsonObject[] trials = Trials(host.Log("_Flanker_"));
                Assert.Equal(seen.Select(t => t.target), trials.Select(t => t["Target"].AsString));
                Assert.Equal(seen.Select(t => t.congruent ? "Congruent" : "Incongruent"), trials.Select(t => t["ProblemType"].AsString));
                Assert.Equal(seen.Select(t => t.congruent), trials.Select(t => t["IsCorrect"].AsBoolean));
                // At least one incongruent trial, so some wrong answers are covered.
                Assert.Contains(seen, t => !t.congruent);
                JsonObject entry = BatteryEntry(host, "Flanker");
                // Hits are the congruent trials and misses the incongruent ones.
                Assert.Equal(seen.Count(t => t.congruent), entry["TotalHits"].AsInteger);
                Assert.Equal(seen.Count(t => !t.congruent), entry["TotalMisses"].AsInteger);
            }
        }

        [Fact]
        public void FlankerWithCatsAndDogsLogsTheAnimalThatEachTrialShows()
        {
            using (var host = new HostSession())
            {
                host.RunBattery("Flanker", Stage<FlankerStageInfo>(s =>
                {
                    // Cats and dogs instead of arrows, one round per stimulus.
                    s.StimType = FlankerEngine.StimType.CatsAndDogs;
                    s.AssessmentRoundsPerStim = 1;
                    s.UsingJitter = false;
                }));
                // Each assessment trial's middle animal as the screen shows it, e.g. picture "leftFacingCat".
                var seen = new List<string>();
                bool assessment = false;
                for (int step = 0; step < 600 && !host.Shows("[Button] BatteryEditorScene/runButton"); step++)
                {
                    // The target picture's name gives the way it faces and the animal.
                    Match target = host.Screen.Select(l => Regex.Match(l, "^\\[Image\\] Flanker/taskPanel/imagePanel/target picture \"(left|right)Facing(Cat|Dog)\"$"))
                        .FirstOrDefault(m => m.Success);
                    if (target != null)
                    {
                        if (assessment)
                        {
                            // "leftFacingCat" becomes "Left Facing Cat", the form of the log's
                            // Target.
                            seen.Add((target.Groups[1].Value == "left" ? "Left" : "Right") + " Facing " + target.Groups[2].Value);
                        }
                        // Answers by the way the target faces, so every trial is answered right.
                        host.Do("click " + target.Groups[1].Value + "Button");
                    }
                    else if (host.Shows("[Button] Flanker/playButton"))
                    {
                        assessment = host.Shows("[Button] Flanker/playButton \"Play\"");
                        host.Do("click playButton");
                    }
                    host.Do("wait 0.2");
                }
                Assert.True(host.Shows("[Button] BatteryEditorScene/runButton"), "the task did not end:\n" + string.Join("\n", host.Screen));

                Assert.Equal(seen, Trials(host.Log("_Flanker_")).Select(t => t["Target"].AsString));
                // Both animals must have appeared.
                Assert.Contains(seen, t => t.EndsWith("Cat"));
                Assert.Contains(seen, t => t.EndsWith("Dog"));
            }
        }

        [Fact]
        public void RuleSwitchScoresEachAssessmentTrialByTheCuedRule()
        {
            using (var host = new HostSession())
            {
                // One set each of colour, shape and mixed.
                host.RunBattery("Switch", Stage<RuleSwitchStageInfo>(s => { s.ColorAssessmentSets = 1; s.ShapeAssessmentSets = 1; s.MixedAssessmentSets = 1; }));
                Assert.DoesNotContain(host.Screen, line => Regex.IsMatch(line, "/(left|right)Button "));
                // Every trial is answered with the left button.
                PlayThrough(host, "playButton", "leftButton");

                JsonObject[] trials = Trials(host.Log("RuleSwitchTrial"));
                Assert.True(trials.Length >= 2);
                // Left answers red by colour and square by shape.
                Assert.All(trials, t => Assert.Equal(
                    t["ProblemType"].AsString == "Color" ? t["TargetColor"].AsString == "Red" : t["TargetShape"].AsString == "Square",
                    t["IsCorrect"].AsBoolean));
                // Left is wrong on some trials, so both outcomes are logged.
                Assert.Contains(trials, t => !t["IsCorrect"].AsBoolean);
                JsonObject entry = BatteryEntry(host, "RuleSwitch");
                // Hits count the correct trials.
                Assert.Equal(trials.Count(t => t["IsCorrect"].AsBoolean), entry["TotalHits"].AsInteger);
            }
        }

        [Fact]
        public void DogsAndMonkeysScoresATapBesideTheDogAndAwayFromTheMonkey()
        {
            using (var host = new HostSession())
            {
                host.RunBattery("Dogs", Stage<DogsAndMonkeysStageInfo>(s =>
                {
                    // No practice or training rounds. The mixed block has one target round and one
                    // non-target round on each side, four trials in all.
                    s.NumPracticeRoundsEachSide = 0;
                    s.NumTrainingRoundsEachSide = 0;
                    s.NumMixedPracticeLeftTargetRounds = s.NumMixedPracticeRightTargetRounds = 0;
                    s.NumMixedPracticeLeftNonTargetRounds = s.NumMixedPracticeRightNonTargetRounds = 0;
                    s.NumMixedLeftTargetRounds = s.NumMixedRightTargetRounds = 1;
                    s.NumMixedLeftNonTargetRounds = s.NumMixedRightNonTargetRounds = 1;
                }));
                // continueButton is clicked when it shows. Otherwise the trial is answered with
                // leftButton.
                PlayThrough(host, "continueButton", "leftButton");

                // Skips the first line and keeps the lines that carry a "stage" field.
                JsonObject[] trials = host.Log("_DogsAndMonkeys_").Skip(1).Where(l => l.Contains("\"stage\"")).Select(Json).ToArray();
                Assert.Equal(4, trials.Length);
                Assert.All(trials, t => Assert.Equal(t["response_pos"].AsString, "Left"));
                // A left answer is correct when the trial is congruent and the stimulus is on the
                // left, or incongruent and on the right.
                Assert.All(trials, t => Assert.Equal(
                    (t["problem_type"].AsString == "Congruent") == (t["stim_pos"].AsString == "Left"), t["is_correct"].AsBoolean));
                // Two of the four trials fit that, so two are correct.
                Assert.Equal(2, trials.Count(t => t["is_correct"].AsBoolean));
                Assert.Contains("DogsAndMonkeys", BatteryEntry(host, "DogsAndMonkeys").ToString());
            }
        }

        [Fact]
        public void LetterNumberSpanScoresTheSortedNumbersAndLettersOfEachSequence()
        {
            using (var host = new HostSession())
            {
                // Sequences of length four only.
                host.RunBattery("Span", Stage<LetterNumberStageInfo>(s => { s.MinSequenceLength = 4; s.MaxSequenceLength = 4; }));
                // Two play presses start the practice.
                host.Do("click playButton", "click playButton");
                // The practice sequences 6F, G4, 3W5, T7L, 9J1: the second answered without its letter.
                foreach ((string numbers, string letters) in new[] { ("6", "F"), ("4", ""), ("35", "W"), ("7", "LT"), ("19", "J") })
                {
                    // Numbers first, then letters, each sorted: 3W5 is answered 35 and W, T7L as 7
                    // and LT, 9J1 as 19 and J.
                    Answer(host, "numberPad", numbers, "numbersDoneKey");
                    Answer(host, "letterPad", letters, "lettersDoneKey");
                }
                // The calibration and the assessment answered empty.
                PlayThrough(host, "playButton", "menuButton", "numbersDoneKey");

                JsonObject[] trials = Trials(host.Log("LetterNumberSpanTrial"));
                // Only the second practice sequence, answered without its letter, is wrong.
                Assert.Equal(new[] { true, false, true, true, true },
                    trials.Where(t => t["Stage"].AsString == "Practice").Select(t => t["IsCorrect"].AsBoolean));
                // The fourth trial logs the letters as typed.
                Assert.Equal("LT", trials[3]["LetterInput"].AsString);
                // Each trial's letter entry starts no earlier than its number entry ends and no
                // later than its letter entry ends.
                Assert.All(trials, t => Assert.InRange(t["LetterStartTime"].AsNumber, t["NumberEndTime"].AsNumber, t["LetterEndTime"].AsNumber));
                // No trial after the five practice ones is correct.
                Assert.DoesNotContain(trials.Skip(5), t => t["IsCorrect"].AsBoolean);
                JsonObject entry = BatteryEntry(host, "LetterNumber");
                // With no hits, every assessment trial counts as a miss.
                Assert.Equal(0, entry["Hit"].AsInteger);
                Assert.Equal(trials.Count(t => t["Stage"].AsString == "Assessment"), entry["Miss"].AsInteger);
                Assert.True(entry["Miss"].AsInteger > 0);
            }
        }

        // Waits for the pad to open, taps the keys, then the pad's done key.
        private static void Answer(HostSession host, string pad, string keys, string done)
        {
            // Waits in 0.1 s steps, at most 100 of them, until a screen line holds the pad's path.
            for (int step = 0; step < 100 && !host.Screen.Any(l => l.Contains("/" + pad + "/")); step++)
            {
                host.Do("wait 0.1");
            }
            // Each key is clicked by its path under the pad, for example "click numberPad/3", then
            // the done key. An empty string clicks only the done key.
            host.Do(keys.Select(k => "click " + pad + "/" + k).Append("click " + done).ToArray());
        }


        [Fact]
        public void ER40ShowsTheDownloadedFacesAndScoresTheNamedEmotion()
        {
            using (var host = new HostSession())
            using (DownloadFaces(host))
            {
                // Tutorial off and one round per stimulus, which gives the five trials checked
                // below.
                host.RunBattery("Faces", Stage<ER40StageInfo>(s => { s.EnableTutorial = false; s.AssessmentRoundsPerStim = 1; }));
                // The face and the answer buttons show only in a trial.
                Assert.DoesNotContain(host.Screen, line => Regex.IsMatch(line, "/(target|(happy|sad|angry|fearful|neutral)Button) "));
                // "Continue" matches by its label in PlayThrough. Every trial is answered happy.
                PlayThrough(host, "playButton", "Continue", "happyButton");

                JsonObject[] trials = Trials(host.Log("_ER40_"));
                Assert.Equal(5, trials.Length);
                // A happy answer is right only where the target is Happy, which gives one hit and
                // four misses.
                Assert.All(trials, t => Assert.Equal(t["Target"].AsString == "Happy", t["IsCorrect"].AsBoolean));
                JsonObject entry = BatteryEntry(host, "ER40");
                Assert.Equal(1, entry["TotalHits"].AsInteger);
                Assert.Equal(4, entry["TotalMisses"].AsInteger);
            }
        }

        [Fact]
        public void ER40LeavesTheNextTrialToItsOwnAnswerAfterATapThatCameTooLate()
        {
            using (var host = new HostSession())
            using (DownloadFaces(host))
            {
                // Cue and response times of 5. After the play press and a 5.6 s wait, the first
                // trial has run out and been logged.
                host.RunBattery("Faces", Stage<ER40StageInfo>(s =>
                {
                    s.EnableTutorial = false;
                    s.AssessmentRoundsPerStim = 1;
                    s.CueTime = 5;
                    s.ResponseTime = 5;
                }));
                // The first trial runs out of time; a tap comes before the next trial.
                host.Do("click playButton", "wait 5.6");
                Assert.Single(Trials(host.Log("_ER40_")));
                // The late happy tap must not be logged as the next trial's answer: there is still
                // one trial a second later.
                host.Do("click happyButton", "wait 1");

                Assert.Single(Trials(host.Log("_ER40_")));
            }
        }

        [Fact]
        public void NBackScoresATapOnAPictureByWhetherItMatchesTheOneBefore()
        {
            using (var host = new HostSession())
            {
                host.RunBattery("Back", Stage<NBackStageInfo>(s =>
                {
                    // N fixed at 1, with four practice trials and six per level.
                    s.MinNLevel = 1;
                    s.MaxNLevel = 1;
                    s.PracticeTrialBatchSize = 4;
                    s.TrialPerLevelAmount = 6;
                }));
                // Through the tutorial slides, then a tap on every picture; the exit button once the session is over.
                for (int step = 0; step < 400 && !host.Shows("[Button] BatteryEditorScene/runButton"); step++)
                {
                    // The exit button once the finished text shows. Otherwise the first of the
                    // slide, continue and picture buttons on screen; the trailing space keeps
                    // longer names from matching. First throws if none shows, which fails the
                    // test.
                    string button = host.Shows("[Text] nearTransferTask/finishedText") ? "exitButton"
                        : new[] { "nextSlideButton", "continueButton", "jalveMexButton/button" }.First(b => host.Shows("[Button] nearTransferTask/" + b + " "));
                    host.Do("click " + button, "wait 0.2");
                }

                // Trials are the lines after the first one that carry a block number.
                JsonObject[] trials = host.Log("NearTransfer").Skip(1).Where(l => l.Contains("\"block\"")).Select(Json).ToArray();
                // A tap is correct on a target, and a timeout is correct on a non-target.
                Assert.All(trials, t => Assert.Equal(t["timed_out"].AsBoolean ? t["stim_type"].AsString != "Target" : t["stim_type"].AsString == "Target",
                    t["is_correct"].AsBoolean));
                Assert.Contains(trials, t => t["is_correct"].AsBoolean);
                Assert.Contains(trials, t => !t["is_correct"].AsBoolean);
                JsonObject[] blocks = host.Log("_Battery_").Where(l => l.Contains("\"Task\":\"NBack\"")).Select(l => Json(l)["Data"].AsJsonObject).ToArray();
                // Two NBack entries in the battery log.
                Assert.Equal(2, blocks.Length);
                foreach (JsonObject block in blocks)
                {
                    // For each block, hits are the tapped targets and false alarms the tapped
                    // non-targets.
                    JsonObject[] tapped = trials.Where(t => t["block"].AsInteger == block["Block"].AsInteger && !t["timed_out"].AsBoolean).ToArray();
                    Assert.Equal(tapped.Count(t => t["stim_type"].AsString == "Target"), block["Hits"].AsInteger);
                    Assert.Equal(tapped.Count(t => t["stim_type"].AsString != "Target"), block["FalseAlarms"].AsInteger);
                }
            }
        }

        [Fact]
        public void MatrixReasoningScoresTheChosenAnswerOfEachProblemOnSubmit()
        {
            using (var host = new HostSession())
            {
                // The tutorial is off, so the first screen is a problem.
                host.RunBattery("Matrix", Stage<MatrixReasoningStageInfo>(s => s.ShowTutorial = false));
                // Set A's three problems (answers 3, 0, 7), each answered with the first choice, then submitted.
                for (int step = 0; step < 40 && !host.Shows("[Button] BatteryEditorScene/runButton"); step++)
                {
                    // Continue on the stats panel, Submit in the modal dialog, otherwise the first
                    // choice, Image00, and then next.
                    if (host.Shows("[Button] MatrixReasoningTaskScene/statsPanel/continueButton"))
                    {
                        host.Do("click continueButton", "wait 0.5");
                    }
                    else if (host.Shows("[Button] Main/modalDialog/ButtonA \"Submit\""))
                    {
                        host.Do("click modalDialog/ButtonA", "wait 0.5");
                    }
                    else
                    {
                        host.Do("click Image00", "click nextButton", "wait 0.5");
                    }
                }

                JsonObject[] answers = host.Log("MatrixReasoningLog").Skip(1).Where(l => l.Contains("\"ProblemNumber\"")).Select(Json).ToArray();
                // The correct answers of the problems, in order: 3, 0, 7.
                Assert.Equal(new[] { 3, 0, 7 }, answers.Select(a => a["CorrectResponse"].AsInteger).Distinct());
                Assert.All(answers, a => Assert.Equal(0, a["CurrentResponse"].AsInteger));
                JsonObject entry = BatteryEntry(host, "MatrixReasoning");
                // The first choice, 0, is right only for the second problem: one hit, two misses
                // and nothing left unanswered.
                Assert.Equal(1, entry["Hits"].AsInteger);
                Assert.Equal(2, entry["Misses"].AsInteger);
                Assert.Equal(0, entry["NoResponses"].AsInteger);
                Assert.True(host.Shows("[Button] BatteryEditorScene/runButton"));
            }
        }

        // A stage as the editor makes a new one (its displays' defaults), then changed as the test needs.
        private static T Stage<T>(Action<T> set = null) where T : BatteryStageInfo, new()
        {
            var stage = new T();
            // Defaults first, so that the test's changes are not overwritten.
            stage.InitializeProperties();
            set?.Invoke(stage);
            return stage;
        }

        // Plays until the battery editor shows again: each step clicks the first of the buttons (by name or label) that
        // shows, then waits.
        private static void PlayThrough(HostSession host, params string[] buttons)
        {
            // Up to 400 steps with 0.3 s waits.
            for (int step = 0; step < 400 && !host.Shows("[Button] BatteryEditorScene/runButton"); step++)
            {
                // A button matches when its path ends in "/name " or its label equals the name in
                // quotes. Names earlier in the list win.
                string button = buttons.FirstOrDefault(b => host.Screen.Any(l => l.StartsWith("[Button] ") && (l.Contains("/" + b + " ") || l.EndsWith(" \"" + b + "\""))));
                // With no listed button on screen, the step only waits.
                if (button != null)
                {
                    host.Do("click " + button);
                }
                host.Do("wait 0.3");
            }
            Assert.True(host.Shows("[Button] BatteryEditorScene/runButton"), "the task did not end:\n" + string.Join("\n", host.Screen));
        }

        // The faces, downloaded from the module server as the Modules tab does; the server stays up for the test.
        private static ModuleServer DownloadFaces(HostSession host)
        {
            var server = new ModuleServer();
            // The server's address goes into the variable that the web code reads, for this
            // download only.
            Environment.SetEnvironmentVariable(RALNOFEN.Web.Web.ServerVariable, server.Address);
            try
            {
                // Starts the download from the Modules tab, as a user would.
                host.Do("click modulesTab", "click er40Button");
                // Polls up to 100 times until the stimuli are available, sleeping 50 ms of real
                // time and 0.05 s of host time on each pass.
                for (int i = 0; i < 100 && !Stimuli.ER40.ER40Library.GetStimuliAvailable(); i++)
                {
                    System.Threading.Thread.Sleep(50);
                    host.Do("wait 0.05");
                }
            }
            finally
            {
                // Cleared even if the clicks or the polling throw.
                Environment.SetEnvironmentVariable(RALNOFEN.Web.Web.ServerVariable, null);
            }
            // Gives the host half a second after the download.
            host.Do("wait 0.5");
            return server;
        }

        private static JsonObject Json(string line) => JsonValue.Parse(line).AsJsonObject;

        /// <summary>
        /// The lines of a log that carry a Trial event, parsed.
        /// </summary>
        private static JsonObject[] Trials(string[] log) =>
            log.Where(l => l.Contains("\"Event\":\"Trial\"")).Select(Json).ToArray();

        // The data of the task's entry in the battery log.
        private static JsonObject BatteryEntry(HostSession host, string task)
        {
            // The last entry wins if the task logged more than once. Null, meaning no entry, fails
            // with the message below.
            string line = host.Log("_Battery_").LastOrDefault(l => l.Contains("\"Task\":\"" + task + "\""));
            Assert.True(line != null, "no battery log entry of " + task);
            return Json(line)["Data"].AsJsonObject;
        }
    }
}
