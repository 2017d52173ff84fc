/*
 * Reports AudioChannel.Right as the leading ear, offered as the alternative to the left one.
 */
using RALNOFEN.Audio;
using RALNOFEN.Parameters;

namespace Stimuli
{
    [PropertyChoiceTitle("Right")]
    public class RightLeadingEar : StimulusPropertyGroup, ILeadingEar
    {
        AudioChannel ILeadingEar.Channel() => AudioChannel.Right;
    }
}
