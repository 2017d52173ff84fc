namespace RALNOFEN.DataStructures.Generic
{
    /// <summary>
    /// A collection whose values are drawn out one at a time until it is depleted.
    /// </summary>
    public interface IDepletable<T>
    {
        /// <summary>
        /// Whether drawing from a depleted collection first restores all its values.
        /// </summary>
        bool AutoRefill { get; set; }

        void Add(T value);

        /// <summary>
        /// Draws the next value; throws when depleted and AutoRefill is off.
        /// </summary>
        T PopNext();

        /// <summary>
        /// Draws the next value if there is one (refilling first when AutoRefill is on).
        /// </summary>
        bool TryPopNext(out T value);
    }
}
