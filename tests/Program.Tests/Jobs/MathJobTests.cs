/*
 * Plays five math and executive-function tasks through a battery in a HostSession: it reads what
 * each task shows from the screen dump, answers with host.Do scripts, then checks the task's JSON
 * log lines and the battery summary. The reader helpers parse screen lines of the form tag in
 * brackets, object path, then quoted text. The play helpers answer every trial correctly except
 * one chosen trial, so each test can assert exactly one incorrect trial and the exact totals. Each
 * test ends by checking that the battery editor's run button shows again, meaning the battery has
 * finished.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Stimuli;
using Xunit;

namespace Program.Tests.Jobs
{
    // The math and executive-function tasks, each a battery stage run from the battery editor.
    [Collection("ProgramEnvironment")]
    public class MathJobTests
    {
        // The number that a screen text at the given path shows.
        private static int Shown(HostSession host, string path)
        {
            // The space after the path stops a longer path with the same start from matching;
            // Single throws unless exactly one line matches.
            string line = host.Screen.Single(l => l.StartsWith("[Text] " + path + " "));
            // Takes everything from the first quote and trims the quotes, e.g. `[Text] x/label
            // "12"` gives 12.
            return int.Parse(line.Substring(line.IndexOf('"')).Trim('"'));
        }

        // One PASAT+ block: each number is added to the one before it and the sum tapped, wrongly on the given trial.
        private static void PlayPasatBlock(HostSession host, int trials, int wrongTrial = 0)
        {
            const string cue = "PASATPlusScene/singleCuePanel/singleCueController/numberDisplay";
            // The first number shows about 1.5 s after the start tap, and each later one 3 s after
            // the one before, as these waits assume.
            host.Do("click startButton", "wait 1.5");
            int previous = Shown(host, cue);
            host.Do("wait 3");
            int current = Shown(host, cue);
            // Only trials - 1 sums are tapped because the first number has nothing before it, so a
            // block of 6 numbers gives 5 taps.
            for (int trial = 1; trial < trials; trial++)
            {
                int sum = previous + current;
                // On the wrong trial the answer is one more than the sum, except that 15 becomes
                // 14 rather than 16.
                host.Do("wait 3", "click " + (trial != wrongTrial ? sum : sum == 15 ? 14 : sum + 1));
                previous = current;
                // The next number is read only while another tap follows; the 0 set on the last
                // pass is never used.
                current = trial + 1 < trials ? Shown(host, cue) : 0;
            }
        }

        // The top card of a stack (the last dealt of those shown) and the number it shows.
        private static (string card, int number) TopCard(HostSession host, string stack)
        {
            string prefix = "[Text] " + stack + "/Card ";
            // Parses the index after "Card " up to the next '/', e.g. "Card 7/text" gives 7, and
            // keeps the highest; Max throws if the stack shows no card.
            int top = host.Screen.Where(line => line.StartsWith(prefix)).Max(line => int.Parse(line.Substring(prefix.Length).Split('/')[0]));
            return ("Card " + top, Shown(host, stack + "/Card " + top + "/text"));
        }

        // Magnitude comparison trials: the card with the higher number tapped, the other one on the given trial.
        private static void PlayComparisons(HostSession host, int trials, int wrongTrial = -1)
        {
            const string stacks = "MagnitudeComparisonTaskScene/controllerViewElements/tempTaskEngine/taskPanel/task/";
            for (int trial = 0; trial < trials; trial++)
            {
                (string leftCard, int left) = TopCard(host, stacks + "leftCardStack");
                (string rightCard, int right) = TopCard(host, stacks + "rightCardStack");
                // When the trial is not the wrong one, this is simply left > right; on the wrong
                // trial it flips. With left 8 and right 3 on trial 4 (the wrong one), true ==
                // false gives false and the right card is tapped. Equal numbers tap the right
                // card.
                bool tapLeft = (left > right) == (trial != wrongTrial);
                // The click names the card by stack and card only, not by its full path.
                host.Do("click " + (tapLeft ? "leftCardStack/" + leftCard : "rightCardStack/" + rightCard), "wait 0.6");
            }
        }

        [Fact]
        public void MagnitudeComparisonLogsEachTappedPairAndTheTotals()
        {
            using (var host = new HostSession())
            {
                host.RunBattery("Magnitude", new MagnitudeComparisonTaskStageInfo { StageLabel = "Magnitude" });
                host.Do("click startButton", "wait 0.5");
                // Two practice trials, then the test stage after the second start tap.
                PlayComparisons(host, 2);
                host.Do("click startButton", "wait 0.5");
                // The log numbers test trials from 0, so helper index 4 is logged as Trial 4.
                PlayComparisons(host, 20, wrongTrial: 4);
                host.Do("wait 0.5");

                string[] log = host.Log("_MagnitudeComparison_");
                // 22 trial events: the 2 practice trials plus the 20 test trials. The end-of-task
                // totals cover only the test trials.
                Assert.Equal(22, log.Count(line => line.Contains("\"Event\":\"Trial\"")));
                Assert.Contains("\"Trial\":4,", log.Single(line => line.Contains("\"Correct\":false")));
                Assert.Contains(log, line => line.Contains("\"Event\":\"EndOfTask\"") && line.Contains("\"Trials\":20,\"Correct\":19,\"Incorrect\":1,\"NoResponse\":0"));
                // The battery's entry names the task and the file of its own log.
                Assert.Contains(host.Log("_Battery_"), line => line.Contains("\"Task\":\"MagnitudeComparison\"") && line.Contains("_MagnitudeComparison_"));
                Assert.True(host.Shows("[Button] BatteryEditorScene/runButton"));
            }
        }

        // The response time of the trial after the one that timed out.
        private static double ResponseTimeAfterTimeout(string[] trials)
        {
            // Picks the line right after the first timed-out trial.
            string next = trials[Array.FindIndex(trials, line => line.Contains("\"TimedOut\":true")) + 1];
            // Captures the value up to the next comma or closing brace; the invariant culture
            // makes '.' the decimal point.
            return double.Parse(Regex.Match(next, "\"ResponseTime\":([^,}]+)").Groups[1].Value, CultureInfo.InvariantCulture);
        }

        // The animals that the shown card of a numerical Stroop stack holds, as the screen shows them (its spots showing a picture).
        private static int Animals(HostSession host, string stack)
        {
            // Counts only spots that show a picture, so empty spots on the card are not counted.
            return host.Screen.Count(line => line.StartsWith("[Image] ") && line.Contains(stack + "/") && line.Contains("/Spot") && line.Contains(" picture "));
        }

        // Number line trials: the card dragged from above the line's centre (500) to its number, 300 off on the given trial.
        private static void PlayNumberLine(HostSession host, int trials, int wrongTrial = -1)
        {
            for (int trial = 0; trial < trials; trial++)
            {
                (string card, int number) = TopCard(host, "NumberLineTaskScene/controllerViewElements/tempTaskEngine/taskPanel/task/cardStack");
                // The wrong trial moves the drop 300 toward the middle of the line: 120 becomes
                // 420 and 700 becomes 400. On the 1000-wide line this is the 30 percent error that
                // the test expects.
                int spot = trial != wrongTrial ? number : number < 500 ? number + 300 : number - 300;
                // The drag is an offset from the centre, so the number 730 is dragged 230 to the
                // right.
                host.Do($"drag cardStack/{card} {spot - 500} 0", "click submitButton", "wait 2.1");
            }
        }

        [Fact]
        public void NumberLineScoresEachDraggedNumberWithinTenPercentOfTheLineAsCorrect()
        {
            using (var host = new HostSession())
            {
                host.RunBattery("Line", new NumberLineTaskStageInfo { StageLabel = "Line" });
                host.Do("click startButton", "wait 0.5");
                // Three practice trials.
                PlayNumberLine(host, 3);
                Assert.True(host.Shows("[Text] NumberLineTaskScene/controllerViewElements/tempTaskEngine/instructionsText \"Now let’s start the game!"));
                // The first test trial times out (after 15 s); the next one is answered soon after its card shows.
                host.Do("click startButton", "wait 16");
                // 21 answered test trials follow the timed-out one.
                PlayNumberLine(host, 21, wrongTrial: 4);
                host.Do("wait 0.5");

                string[] trials = host.Log("_NumberLine_").Where(line => line.Contains("\"Event\":\"Trial\"")).ToArray();
                // 25 trials: 3 practice, 1 timed out and 21 answered.
                Assert.Equal(25, trials.Length);
                // A card dropped exactly on its number must score zero error.
                Assert.All(trials.Where(line => line.Contains("\"Correct\":true")), line => Assert.Contains("\"PercentAbsoluteError\":0,", line));
                // The timed-out trial comes first, so helper index 4 is logged as Trial 5.
                Assert.Contains("\"Stage\":\"test\",\"Trial\":5,", trials.Single(line => line.Contains("\"PercentAbsoluteError\":30,\"Correct\":false")));
                // The trial after the timeout was answered soon after its card showed, so its
                // response time must stay small.
                Assert.InRange(ResponseTimeAfterTimeout(trials), 0, 2000);
                Assert.Contains(host.Log("_Battery_"), line => line.Contains("\"Task\":\"NumberLine\"") && line.Contains("_NumberLine_"));
                Assert.True(host.Shows("[Button] BatteryEditorScene/runButton"));
            }
        }

        // Running span trials until the stage ends: the pictures shown are watched and the last ones (as many as the cue
        // asks for) tapped on the keyboard, in reverse order on the given answer.
        private static int PlayRunningSpan(HostSession host, int wrongAnswer)
        {
            const string engine = "RunningSpanTaskScene/controllerViewElements/tempTaskEngine/";
            var seen = new List<string>();
            int targets = 0, answers = 0;
            // The cap of 40 answers ends the loop even if the stage never returns to the editor.
            while (!host.Shows("[Button] BatteryEditorScene/runButton") && answers < 40)
            {
                string cue = host.Screen.FirstOrDefault(line => line.StartsWith("[Text] " + engine + "preCue") && line.Contains("<b>last "));
                if (host.Shows("[Button] " + engine + "nextButton"))
                {
                    // Keeps the last count when no cue is shown: "last two" gives 2, and any other
                    // cue gives 3.
                    targets = cue == null ? targets : cue.Contains("<b>last two") ? 2 : 3;
                    host.Do("click nextButton", "wait 0.2");
                }
                else if (host.Shows("[Button] " + engine + "keyboard/key0"))
                {
                    // Takes the last targets pictures seen and maps each to its key, e.g.
                    // "animals3" to key3; if fewer were seen, all of them are used.
                    List<string> keys = seen.Skip(seen.Count - targets).Select(picture => "click keyboard/key" + picture.Substring("animals".Length)).ToList();
                    // The count is compared before it is incremented, so wrongAnswer 3 is the
                    // fourth answer.
                    if (answers++ == wrongAnswer)
                    {
                        // Reversing two targets puts both in the wrong spot; with three targets
                        // the middle one keeps its place.
                        keys.Reverse();
                    }
                    host.Do(keys.Append("click doneButton").ToArray());
                    // Clears the seen pictures so the next trial starts counting fresh.
                    seen.Clear();
                }
                else
                {
                    // The picture shown, as the screen names it: ... slidingDisplay/stimImage picture "animals3".
                    string picture = host.Screen.Select(line => Regex.Match(line, "slidingDisplay/stimImage.* picture \"([^\"]+)\""))
                        .Where(m => m.Success).Select(m => m.Groups[1].Value).FirstOrDefault();
                    // A picture stays on screen across several 0.5 s polls, so it is added only
                    // when it differs from the last one added. The same picture shown twice in a
                    // row is therefore recorded once.
                    if (picture != null && (seen.Count == 0 || seen[seen.Count - 1] != picture))
                    {
                        seen.Add(picture);
                    }
                    host.Do("wait 0.5");
                }
            }
            return answers;
        }

        [Fact]
        public void RunningSpanScoresTheLastPicturesRecalledInTheirPlace()
        {
            using (var host = new HostSession())
            {
                host.RunBattery("Span", new RunningSpanTaskStageInfo { StageLabel = "Span" });
                host.Do("click nextButton");
                // 16 answers in all: the fourth answer, the reversed one, is the first assessment
                // trial.
                Assert.Equal(16, PlayRunningSpan(host, wrongAnswer: 3));
                Assert.True(host.Shows("[Button] BatteryEditorScene/runButton"));

                string[] log = host.Log("_RunningSpan_");
                string[] trials = log.Where(line => line.Contains("\"Event\":\"Trial\"")).ToArray();
                Assert.Equal(16, trials.Length);
                // Both reversed targets count as correct but in the wrong spot.
                Assert.Contains("\"Stage\":\"Assessment\",\"Trial\":1,\"Targets\":2,", trials.Single(line => line.Contains("\"CorrectInCorrectSpot\":0,\"CorrectInWrongSpot\":2")));
                // Each trial's target sequence holds one character per target.
                Assert.All(trials.Select(line => LightJson.JsonValue.Parse(line)), trial => Assert.Equal(trial["TargetSequence"].AsString.Length, trial["Targets"].AsInteger));
                // 12 assessment trials, with 11 perfect and 1 imperfect; 28 + 2 = 30 targets
                // recalled.
                Assert.Contains(log, line => line.Contains("\"Event\":\"EndOfTask\"") && line.Contains("\"Trials\":12,\"PerfectTrials\":11,\"CorrectImperfectTrials\":1,\"CorrectResponsesInCorrectSpot\":28,\"CorrectResponsesInWrongSpot\":2,\"TotalTargets\":30"));
                Assert.Contains(host.Log("_Battery_"), line => line.Contains("\"Task\":\"RunningSpan\""));
            }
        }

        // Numerical Stroop trials: the side with more animals tapped, the other one on the given trial.
        private static void PlayStroop(HostSession host, int trials, int wrongTrial = -1)
        {
            // The prefix is short because it is matched with Contains, not StartsWith.
            const string stacks = "tempTaskEngine/taskPanel/task/";
            for (int trial = 0; trial < trials; trial++)
            {
                // Equal counts make leftHasMore false, so the right side is tapped on a correct
                // trial.
                bool leftHasMore = Animals(host, stacks + "leftCardStack") > Animals(host, stacks + "rightCardStack");
                string side = leftHasMore == (trial != wrongTrial) ? "leftCardStack" : "rightCardStack";
                string card = host.Screen.Single(line => line.StartsWith("[Touch] ") && line.Contains(stacks + side + "/"));
                // Clicks the path that lies between the "[Touch] " tag and the last quoted part of
                // the line.
                host.Do("click " + card.Substring("[Touch] ".Length, card.LastIndexOf(" \"") - "[Touch] ".Length), "wait 0.6");
            }
        }

        [Fact]
        public void NumericalStroopCountsTheSideWithMoreAnimalsAsCorrect()
        {
            using (var host = new HostSession())
            {
                host.RunBattery("Stroop", new NumericalStroopTaskStageInfo { StageLabel = "Stroop" });
                host.Do("click startButton", "wait 0.5");
                // Four practice trials.
                PlayStroop(host, 4);
                // The first test trial times out (after 15 s); the next one is answered soon after its cards show.
                host.Do("click startButton", "wait 16");
                // 59 answered test trials after the timed-out one: 4 + 1 + 59 = 64 trial events.
                PlayStroop(host, 59, wrongTrial: 6);
                host.Do("wait 0.5");

                string[] log = host.Log("_NumericalStroop_");
                string[] trials = log.Where(line => line.Contains("\"Event\":\"Trial\"")).ToArray();
                Assert.Equal(64, trials.Length);
                // With the timed-out trial first, helper index 6 is logged as Trial 7.
                Assert.Contains("\"Stage\":\"test\",\"Trial\":7,", trials.Single(line => line.Contains("\"TimedOut\":false,\"Correct\":false")));
                // 58 correct, 1 incorrect and 1 no response make up the 60 test trials.
                Assert.Contains(log, line => line.Contains("\"Event\":\"EndOfTask\"") && line.Contains("\"Correct\":58,\"Incorrect\":1,\"NoResponse\":1"));
                Assert.InRange(ResponseTimeAfterTimeout(trials), 0, 2000);
                Assert.Contains(host.Log("_Battery_"), line => line.Contains("\"Task\":\"NumericalStroop\""));
                Assert.True(host.Shows("[Button] BatteryEditorScene/runButton"));
            }
        }

        // PASAT+ training trials: the sum of the equation's two numbers tapped, wrongly on the given trial.
        private static void PlayTrainingTrials(HostSession host, int trials, int wrongTrial = -1)
        {
            const string equation = "PASATPlusTrainingScene/controllerViewElements/tutorialView/elements/equationSequence/";
            for (int trial = 0; trial < trials; trial++)
            {
                int sum = Shown(host, equation + "numberLeft/label") + Shown(host, equation + "numberRight/label");
                // On the wrong trial the answer is one more than the sum, except that 10 becomes
                // 9.
                host.Do("click " + (trial != wrongTrial ? sum : sum == 10 ? 9 : sum + 1), "wait 2");
            }
        }

        [Fact]
        public void PasatPlusTrainingRunsItsTutorialPracticeAndScoredTrialsIntoItsLogs()
        {
            using (var host = new HostSession())
            {
                host.RunBattery("Training", new PasatPlusTrainingStageInfo { StageLabel = "Training" });
                // The 10 s wait lets the tutorial run before its practice button is tapped.
                host.Do("click bntStart", "wait 10", "click Let's Practice!", "wait 2");
                PlayTrainingTrials(host, 6);
                host.Do("click Let's Play!", "wait 2");
                // Ten scored trials, with the fourth (index 3) answered wrongly.
                PlayTrainingTrials(host, 10, wrongTrial: 3);

                string summary = host.Log("_Battery_").Single(line => line.Contains("\"Task\":\"PasatPlusTraining\""));
                Assert.Contains("\"TotalTrials\":10,\"Correct\":9,\"Incorrect\":1,\"PracticeTrials\":6", summary);
                // The first log line is skipped, and only lines carrying a trial number are kept.
                string[] trials = host.Log("_PasatPlusTraining_").Skip(1).Where(line => line.Contains("trial_number")).ToArray();
                Assert.Equal(16, trials.Length);
                // Trial numbers run on from practice: 6 practice trials, numbered 0 to 5, put
                // scored index 3 at trial_number 9.
                Assert.Contains("\"trial_number\":9,\"is_practice_trial\":false,\"sequence_index\":3", trials.Single(line => line.Contains("\"correctly_answered\":false")));
                Assert.True(host.Shows("[Button] BatteryEditorScene/runButton"));
            }
        }

        [Fact]
        public void PasatPlusScoresTheTappedSumsOfTwoBlocksIntoItsLogs()
        {
            using (var host = new HostSession())
            {
                host.RunBattery("Pasat", new PasatPlusStageInfo { StageLabel = "Pasat" });
                host.Do("click startButton", "click Next", "click tutorialNextButton");
                // No answer buttons show before the first block starts.
                Assert.DoesNotContain(host.Screen, line => line.Contains("/answerButton"));
                PlayPasatBlock(host, 6);
                // The 10-number blocks are the scored ones. Each gives 9 taps, hence 18 in the
                // summary, and 10 log lines with the first, unanswered number as trial 0.
                PlayPasatBlock(host, 10, wrongTrial: 2);
                PlayPasatBlock(host, 6);
                PlayPasatBlock(host, 10);

                string summary = host.Log("_Battery_").Single(line => line.Contains("\"Task\":\"PasatPlus\""));
                Assert.Contains("\"TotalTrials\":18,\"Correct\":17,\"Incorrect\":1,\"NoResponse\":0", summary);
                string[] scored = host.Log("_PasatPlus_").Where(line => line.Contains("\"is_practice_trial\":false")).ToArray();
                Assert.Equal(20, scored.Length);
                // Trial 0 lines are excluded, so the one wrong answer is trial_number 2.
                Assert.Contains("\"trial_number\":2,", scored.Single(line => !line.Contains("\"trial_number\":0,") && line.Contains("\"correctly_answered\":false")));
                Assert.True(host.Shows("[Button] BatteryEditorScene/runButton"));
            }
        }
    }
}
