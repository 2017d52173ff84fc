using UnityEngine;

/// <summary>
/// The pictures of the running span task's stimulus sets; the keyboard chooses the set in use.
/// </summary>
public class RunningSpanPictureSet : MonoBehaviour
{
    public enum RunningSpanStimulusSet
    {
        animals,
        fruitsAndVeggies,
        MAX
    }

    [SerializeField] private Sprite[] animals;
    [SerializeField] private Sprite[] fruitsAndVeggies;

    public RunningSpanStimulusSet StimulusSet { get; set; }

    public Sprite[] Pictures
    {
        get
        {
            // Every value other than fruitsAndVeggies, MAX included, gives the animals.
            return StimulusSet == RunningSpanStimulusSet.fruitsAndVeggies ? fruitsAndVeggies : animals;
        }
    }
}
