using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New D2StimulusSet", menuName = "Assessment Assets/D2 Stimulus Set", order = 0)]
public class D2StimulusSet : ScriptableObject {

    /// <summary>
    /// The slots must follow the D2Stim order from index 0 through 7, because
    /// InitializeStimSpritePairs maps them by position.
    /// </summary>
    [SerializeField]
    private Sprite[ ] _spriteSet = new Sprite[8];
    
	//This list declaration and then creation of dict from list is used as a way to keep the inspector organized
	//by only showing the sprite array
	public enum D2Stim{
		DogTarget,
		MonkeyTarget,
		DogDistractor1,
		DogDistractor2,
		DogDistractor3,
		MonkeyDistractor1,
		MonkeyDistractor2,
		MonkeyDistractor3,
		MAX
	}

	/// <summary>
	/// Builds a new dictionary on each call. The array needs at least eight entries, or the
	/// indexing below throws.
	/// </summary>
	public Dictionary<D2Stim, Sprite> InitializeStimSpritePairs(){
		Dictionary<D2Stim, Sprite> tempSpriteDict = new Dictionary<D2Stim, Sprite>();
		//Set the dictionary pairs
		tempSpriteDict.Add(D2Stim.DogTarget, _spriteSet[ 0 ]);
		tempSpriteDict.Add(D2Stim.MonkeyTarget, _spriteSet[ 1 ]);
		tempSpriteDict.Add(D2Stim.DogDistractor1, _spriteSet[ 2 ]);
		tempSpriteDict.Add(D2Stim.DogDistractor2, _spriteSet[ 3 ]);
		tempSpriteDict.Add(D2Stim.DogDistractor3, _spriteSet[ 4 ]);
		tempSpriteDict.Add(D2Stim.MonkeyDistractor1, _spriteSet[ 5 ]);
		tempSpriteDict.Add(D2Stim.MonkeyDistractor2, _spriteSet[ 6 ]);
		tempSpriteDict.Add(D2Stim.MonkeyDistractor3, _spriteSet[ 7 ]);
		return tempSpriteDict;
	}

    /// <summary>
    /// Returns the serialized array itself rather than a copy.
    /// </summary>
    public Sprite[ ] SpriteSet {
        get {
            return _spriteSet;
        }
    }
}
