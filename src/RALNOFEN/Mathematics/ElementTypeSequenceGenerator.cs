using System;
using System.Collections.Generic;

namespace RALNOFEN.Mathematics
{
    /// <summary>
    /// Builds a random ordering of a multiset of element types (type i appears elementCounts[i] times)
    /// in which every element passes the subclass's TestElement against the sequence built so far.
    /// Each attempt is a randomized depth-first search with backtracking; subclasses may relax their
    /// rules between attempts in InitializeAttempt.
    /// </summary>
    public abstract class ElementTypeSequenceGenerator
    {
        private const int DefaultAttemptCount = 10;
        private const int SearchesPerAttempt = 3;

        private readonly int[] elementCounts;
        private readonly int[] remainingCounts;
        private readonly List<int> currentSequence = new List<int>();
        private readonly Random randomizer = new Random(CustomRandom.Next());

        protected ElementTypeSequenceGenerator(params int[] elementCounts)
        {
            this.elementCounts = (int[])elementCounts.Clone();
            remainingCounts = new int[elementCounts.Length];
        }

        /// <summary>
        /// The element types placed so far in the current attempt.
        /// </summary>
        protected IReadOnlyList<int> CurrentSequence => currentSequence;

        /// <summary>
        /// Whether elementType may be appended to CurrentSequence.
        /// </summary>
        protected abstract bool TestElement(int elementType);

        /// <summary>
        /// Prepares attempt number attemptNumber (from 0); returns false when no attempts remain.
        /// </summary>
        protected virtual bool InitializeAttempt(int attemptNumber)
        {
            return attemptNumber < DefaultAttemptCount;
        }

        /// <summary>
        /// A full sequence of element types, or null when no attempt found one.
        /// </summary>
        protected List<int> GenerateFullList()
        {
            for (int attempt = 0; ; attempt++)
            {
                if (!InitializeAttempt(attempt))
                {
                    return null;
                }

                // A search that runs out of steps starts again from another random order before the rules are relaxed.
                for (int search = 0; search < SearchesPerAttempt; search++)
                {
                    ResetAttempt();
                    if (TrySearch())
                    {
                        return new List<int>(currentSequence);
                    }
                }
            }
        }

        private void ResetAttempt()
        {
            currentSequence.Clear();
            Array.Copy(elementCounts, remainingCounts, elementCounts.Length);
        }

        private bool TrySearch()
        {
            int total = 0;
            foreach (int count in elementCounts)
            {
                total += Math.Max(0, count);
            }

            int stepBudget = 100 * total + 1000;
            var candidatesPerDepth = new List<List<int>> { OrderedCandidates() };
            while (currentSequence.Count < total)
            {
                List<int> candidates = candidatesPerDepth[candidatesPerDepth.Count - 1];
                if (candidates.Count == 0)
                {
                    candidatesPerDepth.RemoveAt(candidatesPerDepth.Count - 1);
                    if (currentSequence.Count == 0)
                    {
                        return false;
                    }

                    int removed = currentSequence[currentSequence.Count - 1];
                    currentSequence.RemoveAt(currentSequence.Count - 1);
                    remainingCounts[removed]++;
                    continue;
                }

                if (--stepBudget < 0)
                {
                    return false;
                }

                int next = candidates[candidates.Count - 1];
                candidates.RemoveAt(candidates.Count - 1);
                currentSequence.Add(next);
                remainingCounts[next]--;
                candidatesPerDepth.Add(OrderedCandidates());
            }

            return true;
        }

        /// <summary>
        /// The allowed element types for the next position, in try order (last first): a random order
        /// in which types with more remaining copies tend to come first.
        /// </summary>
        private List<int> OrderedCandidates()
        {
            var pool = new List<int>();
            int poolWeight = 0;
            for (int type = 0; type < remainingCounts.Length; type++)
            {
                if (remainingCounts[type] > 0 && TestElement(type))
                {
                    pool.Add(type);
                    poolWeight += remainingCounts[type];
                }
            }

            var tryOrder = new List<int>(pool.Count);
            while (pool.Count > 0)
            {
                int draw = randomizer.Next(poolWeight);
                int index = 0;
                while (draw >= remainingCounts[pool[index]])
                {
                    draw -= remainingCounts[pool[index]];
                    index++;
                }

                tryOrder.Add(pool[index]);
                poolWeight -= remainingCounts[pool[index]];
                pool.RemoveAt(index);
            }

            tryOrder.Reverse();
            return tryOrder;
        }
    }
}
