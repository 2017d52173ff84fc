using RALNOFEN.Parameters;

namespace Stimuli.Synthesized
{
    /// <summary>
    /// The bandwidth range.
    /// </summary>
    [PropertyGroupTitle("Bandwidth")]
    public interface IBandwidth : IPropertyGroup
    {
        /// <summary>
        /// Calculates the spectral bandwidth range.
        /// </summary>
        /// <returns>The Range.</returns>
        /// <param name="centerFreq">The center frequency.</param>
        (double LowFreq, double HighFreq) GetRange(double centerFreq);
    }
}
