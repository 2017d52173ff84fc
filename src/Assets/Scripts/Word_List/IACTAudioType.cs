using RALNOFEN.Audio;
using RALNOFEN.Parameters;
using UnityEngine;

namespace ACT.WordList
{
    /// <summary>
    /// Denotes an audio method for playing audio.
    /// </summary>
    [PropertyGroupTitle("Audio Type", "AudioType")]
    [PropertyGroupInfo("The type of audio to play.")]
    public interface IACTAudioType : IPropertyGroup
    {
        // Given an audio clip, constructs the audio stream associated with the audio type.
        IBGCStream AudioStream { get; }
    }
}
