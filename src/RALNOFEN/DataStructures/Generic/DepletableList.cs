using System;
using System.Collections.Generic;

namespace RALNOFEN.DataStructures.Generic
{
    /// <summary>
    /// A list of values drawn in the order they were added; AutoRefill restarts from the first value once all are drawn.
    /// </summary>
    public class DepletableList<T> : IDepletable<T>
    {
        private readonly List<T> values = new List<T>();
        private int nextIndex;

        public bool AutoRefill { get; set; }

        public void Add(T value)
        {
            values.Add(value);
        }

        public T PopNext()
        {
            if (!TryPopNext(out T value))
            {
                throw new InvalidOperationException("Cannot draw from an empty DepletableList");
            }

            return value;
        }

        public bool TryPopNext(out T value)
        {
            if (nextIndex >= values.Count && AutoRefill)
            {
                nextIndex = 0;
            }

            if (nextIndex >= values.Count)
            {
                value = default;
                return false;
            }

            value = values[nextIndex++];
            return true;
        }
    }
}
