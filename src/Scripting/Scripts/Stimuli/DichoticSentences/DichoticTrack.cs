/*
 * Declares a property group that transforms an audio stream per target flag and reports whether it
 * regulates level.
 */
namespace Stimuli.DichoticSentences
{
    [RALNOFEN.Parameters.PropertyGroupTitle("Dichotic Track", "")]
    public interface IDichoticTrack : RALNOFEN.Parameters.IPropertyGroup
    {
        bool HasLevelRegulation();
        RALNOFEN.Audio.IBGCStream ApplyTransforms(RALNOFEN.Audio.IBGCStream inputStream, bool target);
    }
}
