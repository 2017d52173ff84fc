using System;
using System.Collections.Generic;
using System.Linq;
using RALNOFEN.Parameters;

namespace Stimuli.SpatialRelease
{
    /// <summary>
    /// The values of a selection enum: its members below the closing MAX.
    /// </summary>
    internal static class SelectionValues
    {
        public static T Max<T>() where T : struct, Enum
        {
            return (T)Enum.Parse(typeof(T), "MAX");
        }

        public static List<T> All<T>() where T : struct, Enum
        {
            List<T> values = ((T[])Enum.GetValues(typeof(T))).ToList();
            values.Remove(Max<T>());
            return values;
        }

        public static List<ValueNamePair> Choices<T>(Func<T, string> name) where T : struct, Enum
        {
            return All<T>().Select(x => new ValueNamePair(Convert.ToInt32(x), name(x))).ToList();
        }
    }

    /// <summary>
    /// A selection drawn at random from its options: when the task starts, then at each announced phase of its
    /// generation frequency, or at every read when that is Immediate.
    /// </summary>
    public abstract class DrawnSelection<T> : RandomizingStimulusPropertyGroup where T : struct, Enum
    {
        private T current = SelectionValues.Max<T>();
        private bool drawn;

        [DisplayInputField("GenerationFrequency")]
        public GenerationPhase GenerationFrequency { get; set; }

        /// <summary>Whether a draw leaves out the previous value while another remains.</summary>
        protected virtual bool ExcludesPrevious => false;

        protected virtual bool Offers(T item) => true;

        protected List<T> GetOptions() => SelectionValues.All<T>().Where(Offers).ToList();

        protected T GetSelection() => GenerationFrequency == GenerationPhase.Immediate || !drawn ? Draw() : current;

        public override void InitiatePhase(GenerationPhase phase)
        {
            if (RovingSchedule.Redraws(GenerationFrequency, phase))
            {
                Draw();
            }
        }

        private T Draw()
        {
            List<T> options = GetOptions();
            if (ExcludesPrevious && options.Count > 1)
            {
                options.Remove(current);
            }

            // MAX when nothing is offered, as the enums' GetRandomElement.
            current = options.Count == 0 ? SelectionValues.Max<T>() : options[Randomizer.Next(0, options.Count)];
            drawn = true;
            return current;
        }
    }

    /// <summary>
    /// Any value, optionally never the same twice in a row.
    /// </summary>
    public abstract class RandomSelection<T> : DrawnSelection<T> where T : struct, Enum
    {
        [DisplayInputField("ExcludePrevious")]
        public bool ExcludePrevious { get; set; }

        protected override bool ExcludesPrevious => ExcludePrevious;
    }

    /// <summary>
    /// One of the checked values; the subclass shows a check box for each value.
    /// </summary>
    public abstract class CustomRandomSimpleSelection<T> : DrawnSelection<T> where T : struct, Enum
    {
        private readonly HashSet<T> included = new HashSet<T>();

        protected bool Includes(T item) => included.Contains(item);

        protected void Include(T item, bool value)
        {
            if (value)
            {
                included.Add(item);
            }
            else
            {
                included.Remove(item);
            }
        }

        protected override bool Offers(T item) => included.Contains(item);
    }

    /// <summary>
    /// One of the checked values, optionally never the same twice in a row.
    /// </summary>
    public abstract class CustomRandomSelection<T> : CustomRandomSimpleSelection<T> where T : struct, Enum
    {
        [DisplayInputField("ExcludePrevious")]
        public bool ExcludePrevious { get; set; }

        protected override bool ExcludesPrevious => ExcludePrevious;
    }
}
