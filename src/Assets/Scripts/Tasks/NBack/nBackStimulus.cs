/*
 * Defines the n-back stimulus kinds and the lists that hold them. Each stimulus subclass keeps its
 * own inspector-serialized payload, and in PresentWith it writes that payload into the
 * nBackStimulusPresenter it is given: a color, a sprite, a clip to play, a letter stream, or a
 * game prefab's look and sound. StimulusSet holds an ordered list plus one neutral stimulus and
 * forwards integer indexing to the list; the empty subclasses fix its type parameter for each
 * stimulus kind.
 */
using RALNOFEN.Audio;
using System.Collections.Generic;
using UnityEngine;

#region StimulusClasses

/// <summary>
/// Name and EnumValue are serialized so that stimuli built in the inspector keep them; subclasses
/// set them through the constructors or the protected setters.
/// </summary>
[System.Serializable]
public abstract class nBackStimulus {
    [SerializeField]
    string _name = "";
    [SerializeField]
    int _enumValue;

    /// <summary>
    /// Each implementation writes only the presenter properties it needs; anything it leaves alone
    /// keeps whatever an earlier stimulus set.
    /// </summary>
    public abstract void PresentWith(nBackStimulusPresenter stimulusDisplay);

    public int EnumValue { get => _enumValue; protected set => _enumValue = value; }
    public string Name { get => _name; protected set => _name = value; }
    public nBackStimulus(int enumValue = 0) { EnumValue = enumValue; }
    public nBackStimulus(string name = "", int enumValue = 0) { Name = name; EnumValue = enumValue; }
}

[System.Serializable]
public class ColorStimulus : nBackStimulus {
    [SerializeField]
    Color color = Color.red; // inspector view

    /// <summary>
    /// Chains to the int-only base constructor, so Name keeps its empty default.
    /// </summary>
    public ColorStimulus(Color color, int enumValue = 0) : base(enumValue) {
        this.color = color;
    }

    public override void PresentWith(nBackStimulusPresenter stimulusDisplay) {
        stimulusDisplay.color = color;
    }

    /// <summary>
    /// The enum's integer value becomes EnumValue, and the actual color is looked up through
    /// StimulusColors.
    /// </summary>
    public static explicit operator ColorStimulus(StimulusColor stimulusColor) {
        return new ColorStimulus(StimulusColors.GetStimulusColor(stimulusColor), (int)stimulusColor);
    }

    /// <summary>
    /// Maps back by color alone through StimulusColors; EnumValue is not consulted.
    /// </summary>
    public static explicit operator StimulusColor(ColorStimulus colorStimulus) {
        return StimulusColors.ToStimulusColor(colorStimulus.color);
    }
}

[System.Serializable]
public class SpriteStimulus : nBackStimulus {
    [SerializeField]
    Sprite sprite;

    public SpriteStimulus(Sprite sprite, int enumValue = 0) : base(enumValue) {
        this.sprite = sprite;
    }

    public override void PresentWith(nBackStimulusPresenter stimulusDisplay) {
        // Color is set to white after the sprite, replacing any color an earlier ColorStimulus
        // left on the presenter.
        stimulusDisplay.sprite = sprite;
        stimulusDisplay.color = Color.white;
    }
}

[System.Serializable]
public class AudioStimulus : nBackStimulus {
    [SerializeField]
    AudioClip audioClip;
    [SerializeField]
    Sprite sprite;

    public AudioStimulus(AudioClip audioClip, Sprite sprite, int enumValue = 0) : base(enumValue) {
        this.audioClip = audioClip;
        this.sprite = sprite;
    }
    public override void PresentWith(nBackStimulusPresenter stimulusDisplay) {
        stimulusDisplay.sprite = sprite;
        stimulusDisplay.color = Color.white;
        // Assigning the clip and then calling Play restarts playback from the start, even if the
        // previous clip is still sounding.
        stimulusDisplay.audioSource.clip = audioClip;
        stimulusDisplay.audioSource.Play();
    }
}


[System.Serializable]
public class AudioLetterStimulus : nBackStimulus
{
    [SerializeField]
    string letter = null;
    [SerializeField]
    IBGCStream audioStream = null;
    [SerializeField]
    Sprite sprite;

    /// <summary>
    /// letter is also passed as the base Name, so Name and letter match for this type.
    /// </summary>
    public AudioLetterStimulus(string letter = null, IBGCStream audioStream = null, Sprite sprite = null, int enumValue = 0) : base(letter, enumValue) {
        this.audioStream = audioStream;
        this.sprite = sprite;
        this.letter = letter;
    }

    public override void PresentWith(nBackStimulusPresenter stimulusDisplay)
    {
        stimulusDisplay.sprite = sprite;
        stimulusDisplay.color = Color.white;

        // A null stream makes the stimulus visual only. Reset is called before every play, so a
        // stream reused across trials is handed over in its reset state.
        if (audioStream != null) {
            audioStream.Reset();
            stimulusDisplay.clipPlayer.PlayStream(audioStream);
        }
    }

}

[System.Serializable]
public class GameStimulus : nBackStimulus {
    [SerializeField]
    GameObject _nbackObjectPrefab;

    public GameStimulus(GameObject nBackObjectPrefab, int enumValue = 0) : base(enumValue) {
        this._nbackObjectPrefab = nBackObjectPrefab;
    }

    public GameObject nbackObjectPrefab => _nbackObjectPrefab;

    public override void PresentWith(nBackStimulusPresenter stimulusDisplay) {
        // The prefab must carry both a SpriteRenderer and an NBackGem; without either,
        // GetComponent returns null and the member access throws.
        stimulusDisplay.sprite = this._nbackObjectPrefab.GetComponent<SpriteRenderer>().sprite;
        stimulusDisplay.material = this._nbackObjectPrefab.GetComponent<SpriteRenderer>().material;
        stimulusDisplay.audioSource.clip = this._nbackObjectPrefab.GetComponent<NBackGem>().revealSound;
        stimulusDisplay.audioSource.Play();
    }
}
#endregion

#region StimulusSetClasses

// Sets that contain variable number of images

[System.Serializable]
public class SpriteStimulusSet : StimulusSet<SpriteStimulus> { 
}

[System.Serializable]
public class ColorStimulusSet : StimulusSet<ColorStimulus> {
}

[System.Serializable]
public class AudioStimulusSet : StimulusSet<AudioStimulus> {
}

[System.Serializable]
public class AudioLetterStimulusSet : StimulusSet<AudioLetterStimulus>
{
}

// Sets that contain variable number of images

[System.Serializable]
public class StimulusSet<TStimulus> where TStimulus : nBackStimulus
{
    /// <summary>
    /// Reached through the indexer below; neutralStimulus is kept separately and is not part of
    /// that indexing.
    /// </summary>
    [SerializeField]
    public List<TStimulus> stimuli = new List<TStimulus>();
    [SerializeField]
    public TStimulus neutralStimulus;

    /// <summary>
    /// Reads and writes go straight to the list, so an index outside 0..Count-1 throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public TStimulus this[int index] {
        get{ return stimuli[index];}
        set{ stimuli[index] = value; }
    }
}

[System.Serializable]
public class GameStimulusSet : StimulusSet<GameStimulus> {
}
#endregion
