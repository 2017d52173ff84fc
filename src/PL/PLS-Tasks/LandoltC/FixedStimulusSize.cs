namespace Stimuli.PL.LandoltC
{
    using RALNOFEN.Parameters;

    /// <summary>
    /// Fixed stimulus size choice for LandoltC task.
    /// </summary>
    [DoubleFieldDisplay("Value", "Size", 0.5d, 0, 1000, "degrees")]
    public class FixedStimulusSize : SimpleValueStore<double>, IStimulusSize
    {
        /// <inheritdoc />
        double IStimulusSize.GetStimulusSize()
        {
            // Returned as entered, in degrees; the editor limits it to 0 through 1000.
            return Value;
        }
    }
}
