using System.Collections.Generic;

namespace RALNOFEN.Extensions.Linq
{
    public static class LinqExtensions
    {
        /// <summary>
        /// A sequence holding just item.
        /// </summary>
        public static IEnumerable<T> ToSingleItemEnumberable<T>(this T item)
        {
            yield return item;
        }
    }
}
