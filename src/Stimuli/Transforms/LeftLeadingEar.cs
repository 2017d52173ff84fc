/*
 * Reports the left audio channel as the leading ear.
 */
using RALNOFEN.Audio;
using RALNOFEN.Parameters;

namespace Stimuli
{
    [PropertyChoiceTitle("Left")]
    public class LeftLeadingEar : StimulusPropertyGroup, ILeadingEar
    {
        AudioChannel ILeadingEar.Channel() => AudioChannel.Left;
    }
}
