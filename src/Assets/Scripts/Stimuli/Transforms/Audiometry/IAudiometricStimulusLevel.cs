/*
 * Property group that gives the audiometric stimulus level as a double.
 */
using RALNOFEN.Parameters;

namespace Stimuli.Transforms.Audiometry
{
    [PropertyGroupTitle("Stimulus Level", "")]
    public interface IAudiometricStimulusLevel : IPropertyGroup
    {
        double GetStimulusLevel();
    }
}
