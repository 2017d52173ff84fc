/*
 * Counts one trial group's outcomes. Hits keep their reaction times, so the hit count is the
 * list's length, while misses and no-responses are plain counters. Accuracy and average are worked
 * out when read, and AddSummary writes all five values under keys prefixed with the group's name.
 */
using System.Collections.Generic;
using System.Linq;
using LightJson;

namespace Cognitive.DogsAndMonkeys
{
    /// <summary>
    /// Hits, misses and no-responses of one group of trials, with the reaction times of the hits.
    /// </summary>
    public class TrialStats
    {
        readonly string name;
        readonly List<double> hitReactionTimes = new List<double>();
        int misses;
        int noResponses;

        public TrialStats(string name)
        {
            this.name = name;
        }

        int Hits => hitReactionTimes.Count;

        int Trials => Hits + misses + noResponses;

        /// <summary>
        /// Zero trials gives 0 instead of a division by zero; 3 hits, 1 miss and 0 no-responses
        /// give 0.75.
        /// </summary>
        public double HitAccuracy => Trials == 0 ? 0 : (double)Hits / Trials;

        public double HitAverageReactionTime => Hits == 0 ? 0 : hitReactionTimes.Average();

        public void Hit(double reactionTime)
        {
            hitReactionTimes.Add(reactionTime);
        }

        /// <summary>
        /// A miss's reaction time is not stored; only the count goes up.
        /// </summary>
        public void Miss(double reactionTime)
        {
            misses++;
        }

        public void NoResponse()
        {
            noResponses++;
        }

        public void Reset()
        {
            hitReactionTimes.Clear();
            misses = 0;
            noResponses = 0;
        }

        public void AddSummary(JsonObject summary)
        {
            // With the name "Target", the keys are TargetHits, TargetMisses, TargetNoResponses,
            // TargetHitAccuracy and TargetHitAverageReactionTime.
            summary.Add(name + "Hits", Hits);
            summary.Add(name + "Misses", misses);
            summary.Add(name + "NoResponses", noResponses);
            summary.Add(name + "HitAccuracy", HitAccuracy);
            summary.Add(name + "HitAverageReactionTime", HitAverageReactionTime);
        }
    }
}
