/*
 * Runs the Cancellation stage in a HostSession as the battery editor would. It plays by reading
 * screen lines through regular expressions and sending click and wait commands, then checks the
 * task's logs. The letters test builds its own expected hits, misses, false alarms and correct
 * rejections for each assessment row while it taps, and compares them with the Row events and the
 * battery summary. The two pets tests use PracticeRow to find the dog pictures, then check the
 * feedback pictures and that practice with errors leads back to practice. The class shares the
 * ProgramEnvironment collection, so xUnit does not run it in parallel with the other classes in
 * that collection.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using LightJson;
using RALNOFEN.Parameters;
using Stimuli;
using Xunit;

namespace Program.Tests.Jobs
{
    // Cancellation (D2), a battery stage run from the battery editor: rows of letters in which the participant taps the
    // targets (a, b, c) from left to right and leaves the others; each assessment row is scored as it ends.
    [Collection("ProgramEnvironment")]
    public class CancellationJobTests
    {
        [Fact]
        public void CancellationScoresEachAssessmentRowByTheTargetsTappedAndLeft()
        {
            using (var host = new HostSession())
            {
                var stage = new CancellationTaskStageInfo();
                // InitializeProperties fills in the editor's defaults before the test changes any
                // of them.
                stage.InitializeProperties();
                stage.StimSet = D2Engine.StimSet.Letters;
                // Time for two assessment rows.
                stage.MixedBlockLength = 5;
                host.RunBattery("Letters", stage);
                // The engine's state name tells assessment rows from practice rows.
                D2Engine engine = Host.ProgramHost.Find("D2").GetComponent<D2Engine>();

                // The practice rows answered right; the first assessment row with its targets and one other letter
                // tapped, the second with its last target left.
                var expected = new List<(int hits, int misses, int falseAlarms, int correctRejections)>();
                // Runs until the editor's run button shows again. The cap of 100 steps makes a
                // stuck task fail the assertion below instead of hanging.
                for (int step = 0; step < 100 && !host.Shows("[Button] BatteryEditorScene/runButton"); step++)
                {
                    // A row is on screen when its next button shows.
                    if (host.Shows("[Button] D2/assessmentPanel/D2Row/nextButton"))
                    {
                        // The row's letters as the screen shows them: [Text] D2/assessmentPanel/D2Row/d2Button(Clone)#k/textElement "a".
                        var row = host.Screen.Select(l => Regex.Match(l, "^\\[Text\\] D2/assessmentPanel/D2Row/(d2Button\\(Clone\\)#[0-9]+)/textElement \"(.)\"$"))
                            .Where(m => m.Success).Select(m => (button: m.Groups[1].Value, letter: m.Groups[2].Value)).ToList();
                        // True for each target letter, in screen order.
                        bool[] targets = row.Select(b => new[] { "a", "b", "c" }.Contains(b.letter)).ToArray();
                        // By default the test taps every target and nothing else, as on practice
                        // rows.
                        var taps = Enumerable.Range(0, row.Count).Where(i => targets[i]).ToList();
                        // First assessment row: the first non-target is tapped as well. That gives
                        // every target as a hit, 1 false alarm, and the other non-targets as
                        // correct rejections. With 12 letters of which 4 are targets, the expected
                        // counts are (4, 0, 1, 7).
                        if (engine.CurrentState.Name == D2Engine.letterAssessmentStateName && expected.Count == 0)
                        {
                            taps.Add(Array.IndexOf(targets, false));
                            expected.Add((taps.Count - 1, 0, 1, row.Count - taps.Count));
                        }
                        else if (engine.CurrentState.Name == D2Engine.letterAssessmentStateName)
                        {
                            // Second assessment row: the last target is left, giving 1 miss, and
                            // every non-target counts as a correct rejection. With 12 letters and
                            // 4 targets, the expected counts are (3, 1, 0, 8).
                            taps.RemoveAt(taps.Count - 1);
                            expected.Add((taps.Count, 1, 0, row.Count - taps.Count - 1));
                        }
                        // Each row takes the same time, whatever its taps (a command runs 0.1 s).
                        host.Do(taps.OrderBy(i => i).Select(i => "click " + row[i].button).Append("click nextButton")
                            .Append("wait " + (2.3 - 0.1 * taps.Count).ToString(CultureInfo.InvariantCulture)).ToArray());
                    }
                    else if (host.Shows("[Button] D2/menuButton \"Continue\""))
                    {
                        // The menu's Continue button moves on between rows or blocks.
                        host.Do("click menuButton");
                    }
                    else if (Host.ProgramHost.Find("statsPanel") != null)
                    {
                        // The stats panel is left through its play button.
                        host.Do("click playButton");
                    }
                    // Each step waits 0.3 s for the next screen.
                    host.Do("wait 0.3");
                }
                // The screen dump in the message shows where the task stopped.
                Assert.True(host.Shows("[Button] BatteryEditorScene/runButton"), "the task did not end:\n" + string.Join("\n", host.Screen));

                // Only two assessment rows may have been scored.
                Assert.Equal(2, expected.Count);
                // The Row events of the cancellation log must match the expected counts in order.
                Assert.Equal(expected, host.Log("CancellationLog_").Where(l => l.Contains("\"Event\":\"Row\"")).Select(Json)
                    .Select(r => (r["hits"].AsInteger, r["misses"].AsInteger, r["falseAlarms"].AsInteger, r["correctRejections"].AsInteger)));
                // The last battery entry of the Cancellation task holds the summary.
                JsonObject summary = Json(host.Log("_Battery_").Last(l => l.Contains("\"Task\":\"Cancellation\"")))["Data"].AsJsonObject;
                Assert.Equal(expected.Sum(r => r.hits), summary["Hits"].AsInteger);
                // One miss from the second row and one false alarm from the first, so no row is
                // perfect.
                Assert.Equal(1, summary["Misses"].AsInteger);
                Assert.Equal(1, summary["FalseAlarms"].AsInteger);
                Assert.Equal(expected.Sum(r => r.correctRejections), summary["CorrectRejections"].AsInteger);
                Assert.Equal(0, summary["TotalPerfectRows"].AsInteger);
            }
        }

        [Fact]
        public void DogsAndMonkeysPracticeTellsTheDogFromItsLookalikesByItsPicture()
        {
            using (var host = new HostSession())
            {
                var stage = new CancellationTaskStageInfo();
                stage.InitializeProperties();
                // The stage keeps its default settings.
                host.RunBattery("Pets", stage);
                host.Do("wait 3");
                Assert.True(host.Shows("[Image] D2/statsPanel/statsTextArea/TextArea1/DogTarget picture \"DogTarget\""));
                // Two play presses, with waits, bring up the practice row.
                host.Do("click playButton", "wait 5", "click playButton", "wait 1");

                // The practice row's pictures as the screen shows them, tapped from left to right: its dogs and the first
                // lookalike, which is marked wrong while each dog is marked right.
                var row = PracticeRow(host);
                // The row must hold at least one dog.
                Assert.Contains(row, b => b.picture == "DogTarget");
                // The first non-dog from the left is the one tapped wrongly.
                var lookalike = row.First(b => b.picture != "DogTarget");
                host.Do(row.Where(b => b.picture == "DogTarget" || b == lookalike).Select(b => "click " + b.button).ToArray());
                // Each tapped button's feedback picture must be "sad" for the lookalike and
                // "happy" for every dog.
                Assert.All(row.Where(b => b.picture == "DogTarget" || b == lookalike), b => Assert.True(host.Shows(
                    "[Image] D2/assessmentPanel/D2Row/" + b.button + "/feedback picture \"" + (b == lookalike ? "sad" : "happy") + "\"")));
            }
        }

        [Fact]
        public void DogsPracticeWithALookalikeTappedInEveryRowIsPractisedAgain()
        {
            using (var host = new HostSession())
            {
                var stage = new CancellationTaskStageInfo();
                stage.InitializeProperties();
                host.RunBattery("Pets", stage);
                D2Engine engine = Host.ProgramHost.Find("D2").GetComponent<D2Engine>();
                // The waits and play presses lead into the dog practice.
                host.Do("wait 8", "click playButton", "wait 8", "click playButton", "wait 1");
                // Every row gets all its dogs plus one lookalike. The cap of ten rows ends the
                // loop even if the state never changes.
                for (int rows = 0; rows < 10 && engine.CurrentState.Name == D2Engine.dogPracticeStateName; rows++)
                {
                    var row = PracticeRow(host);
                    var lookalike = row.First(b => b.picture != "DogTarget");
                    host.Do(row.Where(b => b.picture == "DogTarget" || b == lookalike).Select(b => "click " + b.button)
                        .Append("click nextButton").Append("wait 1.5").ToArray());
                }
                // Practice with an error in every row must end in the sad-dog state.
                Assert.Equal(D2Engine.sadDogStateName, engine.CurrentState.Name);

                // Going on from the sad-dog state must bring the dog practice back, with a new row
                // that holds a dog.
                host.Do("wait 8", "click playButton", "wait 8", "click playButton", "wait 1");
                Assert.Equal(D2Engine.dogPracticeStateName, engine.CurrentState.Name);
                Assert.Contains(PracticeRow(host), b => b.picture == "DogTarget");
            }
        }

        // The pictures of the row on screen, from left to right, with their buttons.
        private static List<(string button, string picture)> PracticeRow(HostSession host) =>
            host.Screen.Select(l => Regex.Match(l, "^\\[Image\\] D2/assessmentPanel/D2Row/(d2Button\\(Clone\\)#[0-9]+)/picture picture \"(\\w+)\"$"))
                .Where(m => m.Success).Select(m => (button: m.Groups[1].Value, picture: m.Groups[2].Value)).ToList();

        /// <summary>
        /// Parses one log line as a JSON object.
        /// </summary>
        private static JsonObject Json(string line) => JsonValue.Parse(line).AsJsonObject;
    }
}
