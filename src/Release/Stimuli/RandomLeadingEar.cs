using RALNOFEN.Audio;
using RALNOFEN.Parameters;

namespace Stimuli
{
    /// <summary>
    /// A random leading ear, drawn anew at every call to Channel (see ReducedRandomLeadingEar for one drawn less often).
    /// </summary>
    [PropertyChoiceTitle("Random")]
    public class RandomLeadingEar : RandomizingStimulusPropertyGroup, ILeadingEar
    {
        AudioChannel ILeadingEar.Channel()
        {
            return (AudioChannel)Randomizer.Next(0, 2);
        }
    }
}
