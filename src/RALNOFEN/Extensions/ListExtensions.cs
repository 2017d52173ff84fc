/*
 * Shuffles a list in place with a caller-supplied Random, so a seeded Random repeats the order.
 */
using System;
using System.Collections.Generic;

namespace RALNOFEN.Extensions
{
    public static class ListExtensions
    {
        /// <summary>
        /// Shuffles the list in place (Fisher-Yates).
        /// </summary>
        public static void Shuffle<T>(this IList<T> list, Random randomizer)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                // j includes i, so an item may stay put.
                int j = randomizer.Next(i + 1);
                T temp = list[i];
                list[i] = list[j];
                list[j] = temp;
            }
        }
    }
}
