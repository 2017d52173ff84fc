using System;
using ACT.WordList;
using UnityEngine;

namespace Serialization
{
    /// <summary>
    /// Reads the word-order choices that the word list stages save as strings.
    /// </summary>
    public static class SerializationManager
    {
        /// <summary>
        /// The <see cref="WordOrderType"/> a saved word order names; an unknown name logs an error and gives
        /// <see cref="WordOrderType.Trial1"/>.
        /// </summary>
        public static WordOrderType ParseWordOrderType(string wordOrder)
        {
            return ParseOrder(wordOrder, WordOrderType.Trial1, WordOrderType.MAX);
        }

        /// <summary>
        /// The <see cref="RecognitionWordOrderType"/> a saved word order names; an unknown name logs an error and
        /// gives <see cref="RecognitionWordOrderType.Standard"/>.
        /// </summary>
        public static RecognitionWordOrderType ParseRecognitionWordOrderType(string wordOrder)
        {
            return ParseOrder(wordOrder, RecognitionWordOrderType.Standard, RecognitionWordOrderType.MAX);
        }

        // Accepts the enum name in any case and with or without spaces ("Trial 1", "trial1"); numbers and MAX are refused.
        private static T ParseOrder<T>(string wordOrder, T fallback, T max) where T : struct, Enum
        {
            string name = wordOrder?.Replace(" ", string.Empty) ?? string.Empty;
            if (name.Length > 0 && !char.IsDigit(name[0]) && name[0] != '-' &&
                Enum.TryParse(name, true, out T value) && Enum.IsDefined(typeof(T), value) &&
                Convert.ToInt32(value) < Convert.ToInt32(max))
            {
                return value;
            }

            Debug.LogError($"Unknown {typeof(T).Name}: \"{wordOrder}\"");
            return fallback;
        }
    }
}
