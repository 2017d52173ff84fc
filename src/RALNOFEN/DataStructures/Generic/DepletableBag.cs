using System;
using System.Collections;
using System.Collections.Generic;
using RALNOFEN.Mathematics;

namespace RALNOFEN.DataStructures.Generic
{
    /// <summary>
    /// A bag of values drawn at random without replacement: each value comes out once per cycle,
    /// and Reset (or AutoRefill on depletion) puts every value back.
    /// </summary>
    public class DepletableBag<T> : IDepletable<T>, IEnumerable<T>
    {
        // values[0 .. availableCount) are still in the bag; the rest have been drawn.
        private readonly List<T> values = new List<T>();
        private readonly Random randomizer;
        private int availableCount;

        public DepletableBag(Random randomizer = null)
        {
            this.randomizer = randomizer ?? new Random(CustomRandom.Next());
        }

        public DepletableBag(IEnumerable<T> values, bool autoRefill = false, Random randomizer = null)
            : this(randomizer)
        {
            AutoRefill = autoRefill;
            foreach (T value in values)
            {
                Add(value);
            }
        }

        public bool AutoRefill { get; set; }

        /// <summary>
        /// The number of values still in the bag.
        /// </summary>
        public int Count => availableCount;

        /// <summary>
        /// Adds a value to the bag, available immediately.
        /// </summary>
        public void Add(T value)
        {
            values.Add(value);
            Swap(values.Count - 1, availableCount);
            availableCount++;
        }

        public T PopNext()
        {
            if (!TryPopNext(out T value))
            {
                throw new InvalidOperationException("Cannot draw from an empty DepletableBag");
            }

            return value;
        }

        public bool TryPopNext(out T value)
        {
            if (availableCount == 0 && AutoRefill)
            {
                Reset();
            }

            if (availableCount == 0)
            {
                value = default;
                return false;
            }

            int index = randomizer.Next(availableCount);
            availableCount--;
            Swap(index, availableCount);
            value = values[availableCount];
            return true;
        }

        /// <summary>
        /// Removes one copy of value from the values still in the bag; false if none is left.
        /// </summary>
        public bool DepleteValue(T value)
        {
            var comparer = EqualityComparer<T>.Default;
            for (int i = 0; i < availableCount; i++)
            {
                if (comparer.Equals(values[i], value))
                {
                    availableCount--;
                    Swap(i, availableCount);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Puts every drawn or depleted value back into the bag.
        /// </summary>
        public void Reset()
        {
            availableCount = values.Count;
        }

        /// <summary>
        /// Removes all values, drawn or not.
        /// </summary>
        public void Clear()
        {
            values.Clear();
            availableCount = 0;
        }

        /// <summary>
        /// Enumerates the values still in the bag.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < availableCount; i++)
            {
                yield return values[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private void Swap(int first, int second)
        {
            T temp = values[first];
            values[first] = values[second];
            values[second] = temp;
        }
    }
}
