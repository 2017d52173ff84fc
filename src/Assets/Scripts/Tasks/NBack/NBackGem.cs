using UnityEngine;

/// <summary>
/// A gem prefab of the n-back game stimuli: its sprite renderer shows it, and this sound plays when it is revealed.
/// </summary>
public class NBackGem : MonoBehaviour
{
    public AudioClip revealSound;
}
