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
        [Fact]
        public void CorsiBlocksScoresTheTappedSequenceAgainstTheBlocksThatLitUp()
        {
            using (var host = new HostSession())
            {
                var stage = new CorsiBlocksStageInfo();
                stage.InitializeProperties();
                stage.CorsiMode = CorsiMode.Basic;
                stage.EnableTutorial = false;
                var algorithm = new CorsiBlocksStandardAlgorithm();
                algorithm.InitializeProperties();
                algorithm.MinSequenceLength = algorithm.MaxSequenceLength = algorithm.SequenceLengthThreshold = 2;
                stage.Algorithm = algorithm;
                host.RunBattery("Corsi", stage);
                // The start button is ready once the instructions have shown for five seconds.
                host.Do("wait 5", "click playButton");

                // Two sequences of two blocks: the first tapped back as shown, the second reversed.
                var shown = new List<string>();
                foreach (bool right in new[] { true, false })
                {
                    string sequence = WatchSequence(host);
                    shown.Add(sequence);
                    string taps = right ? sequence : new string(sequence.Reverse().ToArray());
                    host.Do(taps.Select(b => "click block" + b).Append("click submitButton").ToArray());
                }
                host.Do("wait 1.5", "click menuButton", "wait 0.5");
                Assert.True(host.Shows("[Button] BatteryEditorScene/runButton"), string.Join("\n", host.Screen));

                JsonObject[] trials = host.Log("SimpleCorsiTrial").Skip(1).Select(Json).ToArray();
                Assert.Equal(shown, trials.Select(t => t["target_sequence"].AsString));
                Assert.Equal(new[] { true, false }, trials.Select(t => t["perfect_answer"].AsBoolean));
                Assert.Equal(new string(shown[1].Reverse().ToArray()), trials[1]["response_sequence"].AsString);
                Assert.All(trials, t => Assert.True(t["response_submit_time"].AsNumber > t["response_start_time"].AsNumber));
                // Each tap's dwell time runs from its own press, which the engine polls in the press's frame, to its click.
                JsonObject[] presses = host.Log("SimpleCorsiAction").Skip(1).Select(Json).Where(a => a["action"].AsInteger == 1).ToArray();
                Assert.Equal(4, presses.Length);
                Assert.All(presses, t => Assert.InRange(t["dwell_time"].AsNumber, 0, 1000.0 / 60));

                JsonObject summary = Json(host.Log("_Battery_").Last(l => l.Contains("\"Task\":\"CorsiBlocks\"")))["Data"].AsJsonObject;
                Assert.Equal(1, summary["Hits"].AsInteger);
                Assert.Equal(1, summary["Misses"].AsInteger);
                Assert.Equal(0, summary["NoResponse"].AsInteger);
                Assert.Equal(2, summary["LongestForwardSequenceLength"].AsInteger);
            }
        }

        // The blocks that light up on screen ([Button] CorsiTaskScene/block3 "" colour yellow), in turn, until the submit
        // button says it is the participant's turn.
        private static string WatchSequence(HostSession host)
        {
            string sequence = "";
            string lit = null;
            for (int step = 0; step < 200; step++)
            {
                List<string> screen = host.Screen;
                if (screen.Any(line => line.StartsWith("[Button] CorsiTaskScene/submitButton \"Your Turn\"", StringComparison.Ordinal)))
                {
                    return sequence;
                }
                string now = screen.Select(line => Regex.Match(line, "^\\[Button\\] CorsiTaskScene/block(.) \"\" colour yellow$"))
                    .Where(m => m.Success).Select(m => m.Groups[1].Value).FirstOrDefault();
                if (now != null && now != lit)
                {
                    sequence += now;
                }
                lit = now;
                host.Do("wait 0.1");
            }
            Assert.Fail("the blocks never took taps; seen " + sequence);
            return sequence;
        }

        private static JsonObject Json(string line) => JsonValue.Parse(line).AsJsonObject;
    }
}
