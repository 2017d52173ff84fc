/*
 * Builds LightJson arrays from sequences in their order, either straight from ints or strings or
 * from any type through a conversion the caller gives.
 */
using System;
using System.Collections.Generic;
using LightJson;

namespace RALNOFEN.Utility
{
    public static class JsonUtility
    {
        /// <summary>
        /// Each int is added as a JSON number; an empty sequence gives an empty array.
        /// </summary>
        public static JsonArray ToJsonArray(IEnumerable<int> values)
        {
            var array = new JsonArray();
            foreach (int value in values)
            {
                array.Add(value);
            }

            return array;
        }

        /// <summary>
        /// The sequence is enumerated once, so a lazy query behind it runs once per call.
        /// </summary>
        public static JsonArray ToJsonArray(IEnumerable<string> values)
        {
            var array = new JsonArray();
            foreach (string value in values)
            {
                array.Add(value);
            }

            return array;
        }

        /// <summary>
        /// A JSON array holding serializer(value) for each value, in order.
        /// </summary>
        public static JsonArray ToJsonArray<T>(IEnumerable<T> values, Func<T, JsonValue> serializer)
        {
            var array = new JsonArray();
            foreach (T value in values)
            {
                array.Add(serializer(value));
            }

            return array;
        }
    }
}
