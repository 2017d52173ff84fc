using RALNOFEN.Extensions;
using RALNOFEN.Parameters;
using static RALNOFEN.Audio.Synthesis.ChiSTMAudioClip;

namespace Stimuli.REABXTask
{
    /// <summary>
    /// The targets per block parameter.
    /// </summary>
    [PropertyGroupTitle("Targets Per Block")]
    public interface ITargetsPerBlock : IPropertyGroup
    {

        /// <summary>
        /// Gets the targets per block.
        /// </summary>
        /// <returns>the number of targets per block</returns>
        int GetTargetsPerBlock();
    }

    /// <summary>
    /// Always is 0, FirstBlock 1, Never 2. MAX (3) is the count and not a setting.
    /// </summary>
    public enum PrecursorDisplay { Always, FirstBlock, Never, MAX};
}
