/*
 * Drives the private sequence-generator classes nested inside the engines through reflection, then
 * checks each stimulus count and the longest run of any shared feature. Letter-number span scoring
 * runs through a subclass that fills the engine's private fields, sets the report texts and calls
 * Submit, with PROGRAM_DATA pointed at a temp folder while it runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Cognitive.DogsAndMonkeys;
using LightJson;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    // The rules inside the cognitive engines: the dogs-and-monkeys and rule-switch sequence generators (private
    // classes of their engines) and letter-number span scoring.
    public partial class CognitiveSequenceTests
    {
        /// <summary>
        /// Finds the nonpublic nested type, passes the counts as constructor arguments (so their
        /// number must match a constructor), and calls its GenerateStimList.
        /// </summary>
        private static List<object> Generate(Type engine, string generator, params int[] counts)
        {
            Type type = engine.GetNestedType(generator, BindingFlags.NonPublic);
            object instance = Activator.CreateInstance(type, counts.Cast<object>().ToArray());
            var list = (IEnumerable)type.GetMethod("GenerateStimList").Invoke(instance, null);
            return list.Cast<object>().ToList();
        }

        private static int LongestRun<T>(IList<T> items)
        {
            int longest = 0, run = 0;
            for (int i = 0; i < items.Count; i++)
            {
                // A run grows while consecutive items are equal; for example, a,a,b,a,a,a gives
                // runs 1,2,1,1,2,3 and returns 3.
                run = i > 0 && Equals(items[i], items[i - 1]) ? run + 1 : 1;
                longest = Math.Max(longest, run);
            }
            return longest;
        }

        // Stim: TargetLeft, TargetRight, NonTargetLeft, NonTargetRight
        private static List<int> DogsAndMonkeys(params int[] counts) =>
            Generate(typeof(DogsAndMonkeysEngine), "DogsAndMonkeysSequenceGenerator", counts).Select(Convert.ToInt32).ToList();

        [Fact]
        public void DogsAndMonkeysMixedSequenceKeepsCountsAndBreaksSideAndTypeRuns()
        {
            // With four counts, each of the four stimuli appears 12 times. An odd value means the
            // right side, and a value below 2 means a target.
            List<int> stims = DogsAndMonkeys(12, 12, 12, 12);

            Assert.Equal(48, stims.Count);
            Assert.All(Enumerable.Range(0, 4), s => Assert.Equal(12, stims.Count(x => x == s)));
            Assert.True(LongestRun(stims.Select(s => s % 2 == 1).ToList()) <= 3);
            Assert.True(LongestRun(stims.Select(s => s < 2).ToList()) <= 3);
        }

        [Fact]
        public void DogsAndMonkeysSingleTypeSequenceBreaksSideRunsOnly()
        {
            // The two-argument form yields only values 0 and 1, the two target stimuli, six of
            // each.
            List<int> stims = DogsAndMonkeys(6, 0);

            Assert.Equal(12, stims.Count);
            Assert.Equal(6, stims.Count(x => x == 0));
            Assert.Equal(6, stims.Count(x => x == 1));
            Assert.True(LongestRun(stims.Select(s => s % 2 == 1).ToList()) <= 3);
        }

        private static object Field(object trial, string name) => trial.GetType().GetField(name).GetValue(trial);

        [Fact]
        public void RuleSwitchMixedSequenceHasNoMoreThanFourOfAPropertyInARow()
        {
            // A count of 3 gives 24 trials: 8 distinct trials, each repeated three times.
            List<object> trials = Generate(typeof(RuleSwitchEngine), "RuleSwitchSequenceGenerator", 3);

            Assert.Equal(24, trials.Count);
            Assert.Equal(8, trials.Distinct().Count());
            Assert.All(trials.GroupBy(t => t), g => Assert.Equal(3, g.Count()));
            foreach (string property in new[] { "problemType", "stimShape", "stimColor" })
            {
                Assert.True(LongestRun(trials.Select(t => Field(t, property)).ToList()) <= 4);
            }
        }

        /// <summary>
        /// Subclassing gives direct access to the engine's trialLog and report fields and to
        /// Submit.
        /// </summary>
        private sealed class ScoringEngine : LetterNumberSpanEngine
        {
            public int[] Score(string pattern, string letters, string numbers)
            {
                // A single pattern, so Submit scores against this one.
                Set("patterns", new List<string> { pattern });
                Set("lastResponses", new bool[2]);
                // A fresh trial log is created for Submit to use.
                trialLog = LogManager.CreateGeneralLog("LetterNumberSpanTrial", new JsonObject(), new JsonObject());
                letterReport.text = letters;
                numberReport.text = numbers;
                Submit();
                return new[] { "hits", "misses", "correctResponsesCorrectSpot", "correctResponsesWrongSpot" }
                    .Select(name => (int)Field(name).GetValue(this)).ToArray();
            }

            private void Set(string name, object value) => Field(name).SetValue(this, value);

            private static FieldInfo Field(string name) =>
                typeof(LetterNumberSpanEngine).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
        }

        // hits, misses, characters in their sorted place, characters out of it
        private static int[] ScoreLetterNumberSpan(string pattern, string letters, string numbers)
        {
            string previous = Environment.GetEnvironmentVariable("PROGRAM_DATA");
            string folder = Path.Combine(Path.GetTempPath(), "cognitive-" + Guid.NewGuid().ToString("N"));
            try
            {
                Environment.SetEnvironmentVariable("PROGRAM_DATA", folder);
                return new GameObject("LetterNumberSpan").AddComponent<ScoringEngine>().Score(pattern, letters, numbers);
            }
            finally
            {
                Environment.SetEnvironmentVariable("PROGRAM_DATA", previous);
            }
        }

        [Fact]
        public void LetterNumberSpanScoresSortedReportAsHit()
        {
            // Sorted, "K3B7A" gives letters ABK and numbers 37; the report matches, so it scores
            // one hit with all 5 characters in place.
            Assert.Equal(new[] { 1, 0, 5, 0 }, ScoreLetterNumberSpan("K3B7A", "ABK", "37"));
        }

        [Fact]
        public void LetterNumberSpanScoresUnsortedReportAsMissWithPlacedCharacters()
        {
            // Sorted letters would be BK, so "KB" is a miss: 3 and 7 are in place, while K and B
            // are present but out of place.
            Assert.Equal(new[] { 0, 1, 2, 2 }, ScoreLetterNumberSpan("K3B7", "KB", "37"));
        }
    }
}
