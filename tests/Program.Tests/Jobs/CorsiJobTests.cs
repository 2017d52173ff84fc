using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Cognitive.CorsiBlocks;
using LightJson;
using RALNOFEN.Parameters;
using Stimuli;
using Xunit;

namespace Program.Tests.Jobs
{
    // Corsi blocks, a battery stage run from the battery editor.
    [Collection("ProgramEnvironment")]
    public class CorsiJobTests
    {
        // A stage of the given task in basic mode without its tutorial, each sequence two blocks long.
        private static CorsiBlocksStageInfo TwoBlockStage(CorsiTask task)
        {
            // Minimum, maximum and threshold all at 2 make every sequence exactly two blocks long,
            // so a run of two sequences gives four presses.
            var stage = new CorsiBlocksStageInfo();
            stage.InitializeProperties();
            stage.CorsiMode = CorsiMode.Basic;
            stage.CorsiTask = task;
            stage.EnableTutorial = false;
            var algorithm = new CorsiBlocksStandardAlgorithm();
            algorithm.InitializeProperties();
            algorithm.MinSequenceLength = algorithm.MaxSequenceLength = algorithm.SequenceLengthThreshold = 2;
            stage.Algorithm = algorithm;
            return stage;
        }

        [Fact]
        public void CorsiBlocksScoresTheTappedSequenceAgainstTheBlocksThatLitUp()
        {
            using (var host = new HostSession())
            {
                host.RunBattery("Corsi", TwoBlockStage(CorsiTask.SimpleCorsi));
                // The start button is ready once the instructions have shown for five seconds.
                host.Do("wait 5", "click playButton");

                // Two sequences of two blocks: the first tapped back as shown, the second reversed. A simple Corsi run has
                // no distractor.
                var shown = new List<string>();
                // The forward sequence should score as the hit and the reversed one as the miss.
                foreach (bool right in new[] { true, false })
                {
                    Assert.DoesNotContain(host.Screen, line => line.Contains("/distractorPanel"));
                    string sequence = WatchSequence(host);
                    shown.Add(sequence);
                    string taps = right ? sequence : new string(sequence.Reverse().ToArray());
                    host.Do(taps.Select(b => "click block" + b).Append("click submitButton").ToArray());
                }
                host.Do("wait 1.5", "click menuButton", "wait 0.5");
                Assert.True(host.Shows("[Button] BatteryEditorScene/runButton"), string.Join("\n", host.Screen));

                // Every line after the first is parsed as a JSON trial; the first line is left
                // out.
                JsonObject[] trials = host.Log("SimpleCorsiTrial").Skip(1).Select(Json).ToArray();
                Assert.Equal(shown, trials.Select(t => t["target_sequence"].AsString));
                Assert.Equal(new[] { true, false }, trials.Select(t => t["perfect_answer"].AsBoolean));
                Assert.Equal(new string(shown[1].Reverse().ToArray()), trials[1]["response_sequence"].AsString);
                Assert.All(trials, t => Assert.True(t["response_submit_time"].AsNumber > t["response_start_time"].AsNumber));
                // Each tap's dwell time runs from its own press, which the engine polls in the press's frame, to its click.
                JsonObject[] presses = host.Log("SimpleCorsiAction").Skip(1).Select(Json).Where(a => a["action"].AsInteger == 1).ToArray();
                Assert.Equal(4, presses.Length);
                // Each dwell time lies within one frame at 60 fps: 1000 / 60 ≈ 16.7 ms.
                Assert.All(presses, t => Assert.InRange(t["dwell_time"].AsNumber, 0, 1000.0 / 60));

                // Last takes the newest Corsi summary the battery log holds.
                JsonObject summary = Json(host.Log("_Battery_").Last(l => l.Contains("\"Task\":\"CorsiBlocks\"")))["Data"].AsJsonObject;
                Assert.Equal(1, summary["Hits"].AsInteger);
                Assert.Equal(1, summary["Misses"].AsInteger);
                Assert.Equal(0, summary["NoResponse"].AsInteger);
                Assert.Equal(2, summary["LongestForwardSequenceLength"].AsInteger);
            }
        }

        [Fact]
        public void ComplexCorsiCountsATimedOutDistractorAsANoResponseOnly()
        {
            using (var host = new HostSession())
            {
                host.RunBattery("Complex", TwoBlockStage(CorsiTask.ComplexCorsi));
                Assert.DoesNotContain(host.Screen, line => line.Contains("/distractorPanel"));
                // Complex Corsi waits 10 s for its start button, against 5 s for the simple run.
                host.Do("wait 10", "click playButton");

                // A distractor follows each block shown: the animal dragged onto its own spot, onto the other one, onto its
                // own again, then left until it times out (5 s); each sequence's blocks are tapped in any order.
                const string panel = "[Touch] CorsiTaskScene/distractorPanel/";
                var percents = new List<string>();
                // The 400-step cap stops the loop if the menu button never reads "Continue".
                for (int step = 0; step < 400 && !host.Shows("[Button] CorsiTaskScene/menuButton \"Continue\""); step++)
                {
                    if (host.Shows(panel + "distractorStimulus"))
                    {
                        percents.Add(host.Screen.Single(line => line.Contains("/distractorPercentCorrectDisplay ")));
                        bool dog = host.Shows("[Image] CorsiTaskScene/distractorPanel/distractorStimulus/stimulusImage picture \"dogSprite\"");
                        // On the first and third distractors the picture goes to its own spot (the
                        // dog to DogBone, the other picture to Banana); on the second the spots
                        // are swapped.
                        string spot = host.Screen.Single(line => line.StartsWith(panel) && line.Contains(dog == (percents.Count != 2) ? "DogBone" : "Banana"));
                        // The fourth distractor gets no drag: 5.5 s outlasts its 5 s limit.
                        host.Do(percents.Count == 4 ? "wait 5.5" : "drag distractorStimulus onto " + spot.Substring(panel.Length).Split(' ')[0]);
                    }
                    else if (host.Shows("[Button] CorsiTaskScene/submitButton \"Your Turn\""))
                    {
                        host.Do("click block1", "click block2", "click submitButton");
                    }
                    host.Do("wait 0.1");
                }
                // The display is read before each distractor is answered and drops fractions: 100%
                // with none scored, 1 of 1, 1 of 2 = 50%, then 2 of 3 = 66.7% shown as 66%.
                Assert.Equal(new[] { "100%", "100%", "50%", "66%" }, percents.Select(line => line.Split('"')[1]));

                JsonObject summary = Json(host.Log("_Battery_").Last(l => l.Contains("\"Task\":\"CorsiBlocks\"")))["Data"].AsJsonObject;
                Assert.Equal(2, summary["DistractorHits"].AsInteger);
                Assert.Equal(1, summary["DistractorMisses"].AsInteger);
                // The timed-out distractor counts only as a no-response, never also as a miss.
                Assert.Equal(1, summary["DistractorNoResponse"].AsInteger);
            }
        }

        // The blocks that light up on screen ([Button] CorsiTaskScene/block3 "" colour yellow), in turn, until the submit
        // button says it is the participant's turn.
        private static string WatchSequence(HostSession host)
        {
            string sequence = "";
            string lit = null;
            // 200 polls 0.1 s apart allow about 20 s for the sequence to finish showing.
            for (int step = 0; step < 200; step++)
            {
                List<string> screen = host.Screen;
                if (screen.Any(line => line.StartsWith("[Button] CorsiTaskScene/submitButton \"Your Turn\"", StringComparison.Ordinal)))
                {
                    return sequence;
                }
                // The group takes one character after "block", so only single-character block
                // names match; with several lit, the first listed counts.
                string now = screen.Select(line => Regex.Match(line, "^\\[Button\\] CorsiTaskScene/block(.) \"\" colour yellow$"))
                    .Where(m => m.Success).Select(m => m.Groups[1].Value).FirstOrDefault();
                // A block adds one digit when it lights; staying lit over several polls adds
                // nothing, and lighting again after a poll with none lit adds it again.
                if (now != null && now != lit)
                {
                    sequence += now;
                }
                lit = now;
                host.Do("wait 0.1");
            }
            // Assert.Fail throws; the return only satisfies the compiler.
            Assert.Fail("the blocks never took taps; seen " + sequence);
            return sequence;
        }

        private static JsonObject Json(string line) => JsonValue.Parse(line).AsJsonObject;
    }
}
