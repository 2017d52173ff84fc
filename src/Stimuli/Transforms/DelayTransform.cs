using RALNOFEN.Audio;
using RALNOFEN.Parameters;

namespace Stimuli.Transforms
{
    /// <summary>
    /// A property group which cna be used to take any underlying transform and apply a delay to it.
    /// The delay can be applied via any number of <see cref="DelayStrategyBase"/> implementing classes.
    /// Useful for producing echo like effects, among other things.
    /// </summary>
    [PropertyChoiceTitle("Delay")]
    [PropertyChoiceInfo("Applies a delay underlying stimulus.")]
    public class DelayTransform : TransformBase
    {
        /// <summary>
        /// AppendSelection limits the choice to the two listed strategies.
        /// </summary>
        [AppendSelection(typeof(Delay.SampleShiftDelayStrategy), typeof(Delay.TimeShiftDelayStrategy))]
        public Delay.IDelayStrategy IDelayStrategy { get; set; }

        protected override IBGCStream ApplyTransform(IBGCStream inputStream)
        {
            // The transform delegates entirely to the selected strategy, which must be set before
            // this runs.
            return IDelayStrategy.ApplyDelay(inputStream);
        }
    }
}
