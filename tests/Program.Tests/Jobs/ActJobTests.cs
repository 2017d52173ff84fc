/*
 * Drives the running program through a HostSession. Each test builds stages with Stage<T>, runs
 * them as a battery, and acts through text commands given to Do (click, drag, hold, wait). It then
 * reads back the on-screen element lines in Screen and the named log files. Helpers work out what
 * to act on from that screen text: Until polls frames for a condition, Trace and Circle find trail
 * circles by label, KnowledgeChoice works out the sum and picks its choice, and UnknownPipes scans
 * the scene roots directly. Tests that need downloaded content start a ModuleServer and wait until
 * the module's button reads Redownload before running.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using ACT.Drawing;
using ACT.Question;
using ACT.TrailMaking;
using RALNOFEN.Parameters;
using Stimuli;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.Jobs
{
    // The ACT tasks and the others of their group, each stage run in a battery opened from Manage in the battery editor;
    // the downloads come from the stand-in server, fetched from the settings screen's modules tab as a user does.
    [Collection("ProgramEnvironment")]
    public class ActJobTests
    {
        [Fact]
        public void QuestionStagesWriteTheirAnswersAndQuestionsToTheScriptContext()
        {
            using (var host = new HostSession())
            {
                // The correct answer is A ("Four"), so choosing "Three" below must be logged as
                // incorrect.
                var single = Stage<QuestionSingleStageInfo>(s =>
                {
                    s.QuestionText = "How many legs has a cat?";
                    s.AnswerVariableKey = "answer";
                    s.QuestionVariableKey = "question";
                    s.Answers.Add(new AnswerStageElement { AnswerTitle = "A", AnswerText = "Four" });
                    s.Answers.Add(new AnswerStageElement { AnswerTitle = "B", AnswerText = "Three" });
                    s.AnswerCheckType = new CorrectAnswerCheckType { CorrectAnswerTitle = "A" };
                });
                var multi = Stage<QuestionMultiStageInfo>(s =>
                {
                    s.AnswersVariableKey = "answers";
                    s.QuestionsVariableKey = "questions";
                    s.QuestionsAndAnswers.Add(new MultiQuestionStageElement { QuestionText = "Slept well?" });
                    s.QuestionsAndAnswers.Add(new MultiQuestionStageElement { QuestionText = "Ate well?" });
                    s.QuestionsAndAnswers.Add(new MultiAnswerStageElement { AnswerTitle = "Y", AnswerText = "Yes" });
                    s.QuestionsAndAnswers.Add(new MultiAnswerStageElement { AnswerTitle = "N", AnswerText = "No" });
                });
                // The empty script stage comes last, so its battery log line shows the context as
                // the two question stages left it.
                host.RunBattery("Questions", single, multi, Stage<ScriptStageInfo>(s => { }));

                // The multi stage's questions shown at once in its grid, each answered in its row (the second first).
                host.Do("click Three", "click continueButton");
                // Rows are numbered from 1 in the order the questions were added, so question2
                // holds the second question.
                Assert.True(host.Shows("[Text] QuestionScene/answerContainer/question2/questionText(Clone) \"Ate well?\""));
                // Row paths are given below the scene root. Answering the second row first must
                // still pair Slept well? with Yes and Ate well? with No, as the asserts below
                // check.
                host.Do("click question2/No", "click question1/Yes", "click continueButton", "wait 0.5");
                string[] log = host.Log("_Battery_");
                Assert.Contains(log, line => line.Contains("\"Answer\":\"Three\",") && line.Contains("\"IsCorrect\":false"));
                Assert.Contains(log, line => line.Contains("{\"Question\":\"Slept well?\",\"Answer\":\"Yes\",") && line.Contains("{\"Question\":\"Ate well?\",\"Answer\":\"No\","));
                // Takes the script stage's line, which is written after both question stages have
                // run.
                string context = log.Last(line => line.Contains("\"Task\":\"Script\""));
                // The single stage stores the answer's text rather than its title B, next to the
                // question text.
                Assert.Contains("\"answer\":\"Three\",\"question\":\"How many legs has a cat?\"", context);
                // The multi stage stores the questions and the answers as arrays in question
                // order.
                Assert.Contains("\"questions\":[\"Slept well?\",\"Ate well?\"],\"answers\":[\"Yes\",\"No\"]", context);
            }
        }

        [Fact]
        public void TrailMakingCountsAWrongCircleAndWritesTheTimeAndErrors()
        {
            using (var host = new HostSession())
            {
                var stage = Stage<TrailMakingTaskStageInfo>(s =>
                {
                    s.GridType = "Part A - SAMPLE";
                    // These three keys name the context values checked in the script stage's line
                    // at the end.
                    s.TimeCompletedKey = "time";
                    s.NumberOfErrorsKey = "errors";
                    s.HasCompletedKey = "completed";
                });
                host.RunBattery("Trail", stage, Stage<ScriptStageInfo>(s => { }));
                // The first circle is marked where to begin, the last where to end.
                Assert.Contains(host.Screen, line => line.StartsWith("[Text] ") && line.EndsWith(" \"Begin\""));
                Assert.Contains(host.Screen, line => line.StartsWith("[Text] ") && line.EndsWith(" \"End\""));

                // 1 to 2, then 4 instead of 3 (an error), back from 2 on to the end.
                Trace(host, "1", "2", "4");
                // The trace resumes at 2, the last right circle, and goes on through 8; the log
                // below shows ResetCount 0.
                Trace(host, "2", "3", "4", "5", "6", "7", "8");
                host.Do("click continueButton", "wait 1");

                Assert.Contains(host.Log("TrailMakingTaskEvents"), line => line.Contains("\"label\":\"4\"") && line.Contains("\"correct\":false"));
                string[] log = host.Log("_Battery_");
                // CorrectCount 8 matches the eight circles 1 to 8 reached in order; ErrorCount 1
                // is the stroke to 4.
                Assert.Contains(log, line => line.Contains("\"Task\":\"TrailMakingTask\"") && line.Contains("\"CorrectCount\":8,\"ResetCount\":0,\"ErrorCount\":1"));
                string context = log.Last(line => line.Contains("\"Task\":\"Script\""));
                // The time is matched as a number in any notation the pattern allows, including an
                // exponent; errors and completed follow it in key order.
                Assert.Matches("\"time\":[0-9.E-]+,\"errors\":1,\"completed\":true", context);
            }
        }

        [Fact]
        public void FreehandDrawingLogsEachSubmittedDrawingAsAPngButNotAnEmptyOne()
        {
            using (var host = new HostSession())
            {
                host.RunBattery("Drawing", Stage<DrawingFreehandStageInfo>(s => s.ContinueButtonDelay = 0));

                // The first submit comes before any stroke, so only the two submits that follow a
                // drag should give a drawing.
                host.Do("click submitButton", "drag drawingImageClient 100 50", "click submitButton",
                    "drag drawingImageClient -80 40", "click submitButton", "click continueButton", "wait 1");

                string drawing = host.Log("_Battery_").Single(line => line.Contains("\"Task\":\"DrawingTask\""));
                // Splitting by the marker gives one more piece than there are occurrences, so this
                // counts the Submit events.
                Assert.Equal(2, drawing.Split("\"Type\":\"Submit\"").Length - 1);
                string[] pngs = Directory.GetFiles(host.DataFolder, "*_SubmittedDrawing_*.png", SearchOption.AllDirectories);
                Assert.Equal(2, pngs.Length);
                // The first four bytes of each file must be the PNG signature.
                Assert.All(pngs, png => Assert.Equal(new byte[] { 137, 80, 78, 71 }, File.ReadAllBytes(png).Take(4)));
                // Each file's name must appear in the drawing's log line, so the log refers to
                // every saved file.
                Assert.All(pngs, png => Assert.Contains(Path.GetFileName(png), drawing));
            }
        }

        [Fact]
        public void QuittingACopyDrawingWhileTheHandIsChosenEndsTheBattery()
        {
            using (var host = new HostSession())
            {
                // Configuration options start from their defaults and are then switched to
                // landscape. They are handed to the configuration stage that runs before the copy
                // drawing.
                var landscape = new DrawingTaskEngine.ConfigurationOptions();
                landscape.InitializeProperties();
                landscape.Landscape = true;
                host.RunBattery("Copy", Stage<ConfigurationStageInfo>(s => s.BatteryStageConfiguration = landscape),
                    Stage<DrawingCopyStageInfo>(s => { }));
                // A new user is first asked which hand they draw with.
                Assert.True(host.Shows("[Button] DrawingScene/leftHandButton"), string.Join("\n", host.Screen));

                // Quit is pressed and confirmed while the hand question is still up, before any
                // drawing starts.
                host.Do("click quitButton", "click Yes", "wait 0.5");
                Assert.True(host.Shows("[Button] BatteryEditorScene/runButton"), "the battery did not end:\n" + string.Join("\n", host.Screen));
            }
        }

        [Fact]
        public void AvdatScoresAWrongHeardSeriesAndARightSeenOne()
        {
            using (var server = new ModuleServer())
            using (var host = new HostSession())
            {
                // Downloads the English module from the ModuleServer through the settings modules
                // tab.
                host.Do("click modulesTab", "click avdatEnglishButton");
                // The button reads Redownload once the download has finished.
                Until(host, () => host.Shows("[Button] SettingsMenuScene/modulesUI/avdatEnglishButton \"Redownload\""));
                var stage = Stage<AvdatStageInfo>(s =>
                {
                    // Pinning every length to 2, with one uncued trial per modality, gives exactly
                    // two trials: one heard and one seen.
                    s.StartingLength = 2;
                    s.MinimumLength = 2;
                    s.MaximumLength = 2;
                    s.AvdatModalityType = new AvdatDualModalityType { AuditoryUncuedTrialsPerLength = 1, VisualUncuedTrialsPerLength = 1, MinimumCorrectTrials = 1 };
                });
                host.RunBattery("Avdat", stage);

                // The heard series left unanswered (done at once); the seen one typed as shown.
                Until(host, () => host.Shows("[Input] AvdatScene/responseField"));
                // Pressing done with nothing typed leaves an empty response, which is logged as
                // incorrect.
                host.Do("click doneButton");
                string seen = "";
                // Polls every quarter second while the seen series plays, until the response field
                // comes back.
                while (!host.Shows("[Input] AvdatScene/responseField"))
                {
                    host.Do("wait 0.25");
                    string digit = host.Screen.FirstOrDefault(line => line.StartsWith("[Text] AvdatScene/digitText"));
                    // The digit is the character just before the line's closing quote. It is
                    // appended only if it differs from the last digit kept, so a digit still on
                    // screen at the next poll is not counted twice.
                    if (digit != null && !seen.EndsWith(digit.Substring(digit.Length - 2, 1)))
                    {
                        seen += digit.Substring(digit.Length - 2, 1);
                    }
                }
                foreach (char digit in seen)
                {
                    // Digit buttons are named by their digit, so clicking each in turn types the
                    // series.
                    host.Do("click " + digit);
                }
                host.Do("click doneButton", "wait 1");
                string[] trials = host.Log("AvdatTrials");
                Assert.Contains(trials, line => line.Contains("\"Modality\":\"Auditory\"") && line.Contains("\"Response\":\"\"") && line.Contains("\"IsCorrect\":false"));
                Assert.Contains(trials, line => line.Contains("\"Modality\":\"Visual\"") && line.Contains($"\"Series\":\"{seen}\",\"Response\":\"{seen}\"") && line.Contains("\"IsCorrect\":true"));
                // One of the two trials is right.
                Assert.Contains(host.Log("_Battery_"), line => line.Contains("\"Task\":\"Avdat\"") && line.Contains("\"TotalCorrect\":1,\"TotalTrials\":2"));
            }
        }

        [Fact]
        public void SpaceRaceTutorialGoesOnAtAPathPipeAndStepsInAtAWrongOne()
        {
            using (var host = new HostSession())
            {
                var stage = Stage<SpaceRaceTutorialStageInfo>(s =>
                {
                    // The first line shows while pipes are being tried; the second appears once a
                    // pipe on the path is revealed.
                    s.DialogueTexts.Add(new SpaceRaceDialogueStageElement { DialogueText = "Find the path." });
                    s.DialogueTexts.Add(new SpaceRaceDialogueStageElement { DialogueText = "Well done." });
                });
                host.RunBattery("Race", stage);
                const string guide = "[Text] SpaceRaceTutorialScene/dialogueManager/dialogueText ";
                Assert.True(host.Shows(guide + "\"Find the path.\""));

                // Unknown pipes in turn until one was on the path (revealed; the guide goes on) and one was not (it stays
                // unknown and the guide keeps its line).
                var tried = new List<Button>();
                bool wrong = false;
                // Keeps trying until both cases have been seen: a wrong pipe, and the guide moving
                // on to its second line.
                while (!wrong || !host.Shows(guide + "\"Well done.\""))
                {
                    // First throws once every unknown pipe has been tried, which fails the test
                    // instead of looping forever.
                    Button pipe = UnknownPipes().First(p => !tried.Contains(p));
                    tried.Add(pipe);
                    // Keeps the guide's line from before the click, to check later that a wrong
                    // pipe leaves it unchanged.
                    string before = host.Screen.Single(line => line.StartsWith(guide));
                    string path = Host.ProgramHost.PathOf(pipe.gameObject);
                    // Click paths are given below the scene root, so the first path segment is cut
                    // off.
                    host.Do("click " + path.Substring(path.IndexOf('/') + 1), "wait 0.1");
                    // A pipe that is still among the unknown ones was not on the path.
                    if (UnknownPipes().Contains(pipe))
                    {
                        wrong = true;
                        Assert.True(host.Shows(before));
                    }
                }

                // Past the guide's last line its next button ends the tutorial and the battery goes on.
                host.Do("click nextDialogueButton", "wait 0.5");
                Assert.True(host.Shows("[Button] BatteryEditorScene/runButton"));
            }
        }

        /// <summary>
        /// Collects every Button under the scene roots named ukPipe(Clone). The list holds
        /// component references, so Contains and the tried list compare the same objects.
        /// </summary>
        private static List<Button> UnknownPipes() => Player.Roots
            .SelectMany(root => root.GetComponentsInChildren<Button>())
            .Where(button => button.name == "ukPipe(Clone)")
            .ToList();

        /// <summary>Runs frames until the condition holds, for at most a few seconds of real time.</summary>
        private static void Until(HostSession host, Func<bool> condition)
        {
            // Measures real time, not frames, so the wait fails after 20 seconds however fast the
            // frames run.
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                // The limit is checked before each 0.1-second frame wait; a condition that already
                // holds never waits at all.
                Assert.True(clock.Elapsed < TimeSpan.FromSeconds(20), "timed out");
                host.Do("wait 0.1");
            }
        }


        [Fact]
        public void KnowledgeBuildersAsksTheServersQuestionsForTwoRoundsAndTheBatteryGoesOnOnce()
        {
            using (var server = new ModuleServer())
            using (var host = new HostSession())
            {
                host.Do("click modulesTab", "click knowledgeBuilderButton");
                Until(host, () => host.Shows("[Button] SettingsMenuScene/modulesUI/knowledgeBuilderButton \"Redownload\""));
                // Two trials in each of two rounds, followed by two instruction stages, to show
                // the battery moves on to each stage once.
                host.RunBattery("KB", Stage<KBStageInfo>(s => { s.Trials = 2; s.Rounds = 2; }),
                    Stage<InstructionsStageInfo>(s => s.InstructionsText = "After"), Stage<InstructionsStageInfo>(s => s.InstructionsText = "Last"));
                Until(host, () => host.Shows("[Text] KnowledgeBuildersScene/viewElements/tutorialViewElements/tutMsg"));
                // Dismisses the tutorial and then the feedback panel shown before the first trial.
                host.Do("click tutorialViewElements/btnDone", "wait 1", "click preTrialFeedbackViewElements/btnDone", "wait 1");

                // Round 1 a right and a wrong answer; its feedback panel (tapped twice: the score, then the next round)
                // leads to round 2, answered rightly.
                AnswerKnowledge(host, true);
                AnswerKnowledge(host, false);
                host.Do("click preTrialFeedbackViewElements/btnDone", "wait 1", "click preTrialFeedbackViewElements/btnDone", "wait 1");
                AnswerKnowledge(host, true);
                AnswerKnowledge(host, true);
                // Quits from the done screen after round 2; the next stage should be the first
                // instruction.
                host.Do("click doneTaskViewElements/quitButton", "wait 1");
                Assert.True(host.Shows("[Text] InstructionsScene/bodyText \"After\""));
                host.Do("click continueButton", "wait 1");
                Assert.True(host.Shows("[Text] InstructionsScene/bodyText \"Last\""));
                host.Do("click continueButton", "wait 1");

                string[] trials = host.Log("KnowledgeBuilders");
                // Trial numbers count from 0 and run on across rounds. Round 1 holds trials 0 and
                // 1 (the wrong one is 1), and round 2 holds 2 and 3.
                Assert.Contains(trials, line => line.Contains("\"trial_number\":1,\"round\":1") && line.Contains("\"correctly_answered\":false"));
                Assert.Contains(trials, line => line.Contains("\"trial_number\":3,\"round\":2") && line.Contains("\"correctly_answered\":true"));
                string[] battery = host.Log("_Battery_");
                // Four trials over the two rounds, one of them answered wrongly.
                Assert.Contains("\"TotalTrials\":4,\"Correct\":3,\"Incorrect\":1", battery.Single(line => line.Contains("\"Task\":\"KnowledgeBuilders\"")));
                // Exactly two Instructions entries, so neither instruction stage ran twice.
                Assert.Equal(2, battery.Count(line => line.Contains("\"Task\":\"Instructions\"")));
                Assert.True(host.Shows("[Button] BatteryEditorScene/runButton"));
            }
        }

        /// <summary>Taps the right or a wrong choice of the shown question, then its feedback's button.</summary>
        private static void AnswerKnowledge(HostSession host, bool right)
        {
            // Waits 2 seconds after the choice for the trial feedback, then dismisses it.
            host.Do("click " + KnowledgeChoice(host, right) + "/button", "wait 2", "click trialFeedbackViewElements/btnDone", "wait 1");
        }

        /// <summary>The choice (choice1 to choice4) that answers the shown sum rightly, or a wrong one.</summary>
        private static string KnowledgeChoice(HostSession host, bool right)
        {
            // Waits until the fourth choice's button is on screen, so all four choices can be
            // read.
            Until(host, () => host.Shows("[Button] KnowledgeBuildersScene/viewElements/choicesElements/container/choice4/button"));
            string prompt = host.Screen.Single(line => line.StartsWith("[Text] KnowledgeBuildersScene/viewElements/promptElements/promptText"));
            // Every number in the prompt line is summed; a prompt showing 3 and 4 gives 7.
            int[] terms = System.Text.RegularExpressions.Regex.Matches(prompt, "[0-9]+").Select(m => int.Parse(m.Value)).ToArray();
            string answer = $"/choiceText \"{terms.Sum()}\"";
            // Takes the first choice whose text equals the sum when right is true, or the first
            // one that does not when it is false.
            string choice = host.Screen.First(line => line.Contains("/choiceText ") && line.EndsWith(answer) == right);
            // The segment before the last one names the choice: .../choice2/choiceText "7" gives
            // choice2.
            return choice.Split('/').Reverse().Skip(1).First();
        }

        /// <summary>Draws from circle to circle of the trail, one stroke a pair, each circle found on screen by its label.</summary>
        private static void Trace(HostSession host, params string[] labels)
        {
            // n labels give n − 1 strokes; ("1", "2", "4") draws 1 to 2 and then 2 to 4.
            for (int i = 0; i + 1 < labels.Length; i++)
            {
                host.Do($"drag {Circle(host, labels[i])} onto {Circle(host, labels[i + 1])}", "wait 0.1");
            }
        }

        // The circle's numbered path in its screen line: [Text] TrailMakingScene/drawingImageClient/circlePrefab(Clone)#k "3".
        private static string Circle(HostSession host, string label) => host.Screen
            .Single(line => line.StartsWith("[Text] TrailMakingScene/drawingImageClient/") && line.EndsWith($" \"{label}\""))
            .Split(' ')[1].Substring("TrailMakingScene/".Length);

        /// <summary>A stage with the defaults the editor gives a new one, then the given values.</summary>
        private static T Stage<T>(Action<T> set) where T : BatteryStageInfo, new()
        {
            var stage = new T();
            stage.InitializeProperties();
            set(stage);
            return stage;
        }
    }
}
