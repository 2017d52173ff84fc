using RALNOFEN.Parameters;

namespace Stimuli.Synthesized
{
    /// <summary>
    /// Allows the constraining of the frequency range considered for rendering.  Setting a base frequency of 10Hz, a component count of 3, and a Minimum frequency of 100Hz would return 100Hz, 110Hz, and 120Hz
    /// </summary>
    [PropertyGroupTitle("Spectral Constraints", "")]
    [PropertyGroupInfo(
        "Allows the constraining of the frequency range considered for rendering.  Setting a base frequency of 10Hz, a component count of 3, and a Minimum frequency of 100Hz would return 100Hz, 110Hz, and 120Hz")]
    public interface ISpectralConstraints : IPropertyGroup
    {
        (double min, double max) GetLimits();
    }
}
