using System;
using System.Collections;
using System.Collections.Generic;

namespace RALNOFEN.DataStructures.Generic
{
    /// <summary>
    /// Keeps the most recent Capacity values; adding to a full buffer drops the oldest.
    /// Index 0 (Head) is the newest value, index Count - 1 (Tail) the oldest; enumeration runs newest to oldest.
    /// </summary>
    public class RingBuffer<T> : IEnumerable<T>
    {
        private readonly T[] values;
        // Slot of the newest value.
        private int headIndex = -1;

        public RingBuffer(int capacity)
        {
            if (capacity < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(capacity), capacity, "RingBuffer capacity must be at least 1");
            }

            values = new T[capacity];
        }

        public int Count { get; private set; }

        public T Head => this[0];

        public T Tail => this[Count - 1];

        public T this[int index]
        {
            get
            {
                if (index < 0 || index >= Count)
                {
                    throw new ArgumentOutOfRangeException(nameof(index), index, $"RingBuffer holds {Count} values");
                }

                return values[(headIndex - index + values.Length) % values.Length];
            }
        }

        public void Add(T value)
        {
            headIndex = (headIndex + 1) % values.Length;
            values[headIndex] = value;
            if (Count < values.Length)
            {
                Count++;
            }
        }

        public void Push(T value) => Add(value);

        public void Clear()
        {
            Array.Clear(values, 0, values.Length);
            headIndex = -1;
            Count = 0;
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < Count; i++)
            {
                yield return this[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
