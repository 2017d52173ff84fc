using RALNOFEN.Audio;
using UnityEngine;

/// <summary>
/// Presents an nBack stimulus; audio source and clip player are read-only, while clip, color,
/// sprite and material are settable.
/// </summary>
public interface nBackStimulusPresenter
{
    AudioSource audioSource { get; }
    RALNOFENClipPlayer clipPlayer { get; }

    AudioClip audioClip { get; set; }
    Color color { get; set; }
    Sprite sprite { get; set; }
    Material material { get; set; }

    void Present(nBackStimulus stimulus);
}
