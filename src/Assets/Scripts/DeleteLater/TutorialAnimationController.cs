using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Drives the tutorial Animator through four bool parameters, whose strings must match the
/// parameter names in the controller.
/// </summary>
public class TutorialAnimationController : MonoBehaviour
{
    [SerializeField] private Animator anim;

    //animator bool keys
    private int dogHash = Animator.StringToHash("DogInstructions");
    private int monkeyHash = Animator.StringToHash("MonkeyInstructions");
    private int mixedSetHash = Animator.StringToHash("MixedSetInstructions");
    private int letterHash = Animator.StringToHash("LetterInstructions");

    /// <summary>
    /// Enables dog-identification animation
    /// </summary>
    public void StartDogTutorial()
    {
        // Each Start method sets one bool without clearing the others, so call StartInactiveState
        // first to show a single tutorial.
        anim.SetBool(dogHash, true);
    }

    /// <summary>
    /// Enables monkey-identification animation
    /// </summary>
    public void StartMonkeyTutorial()
    {
        anim.SetBool(monkeyHash, true);
    }

    /// <summary>
    /// Enables mixed-identification animation
    /// </summary>
    public void StartMixedSetTutorial()
    {
        anim.SetBool(mixedSetHash, true);
    }

    /// <summary>
    /// Enables letter-identification animation
    /// </summary>
    public void StartLetterTutorial()
    {
        anim.SetBool(letterHash, true);
    }

    /// <summary>
    /// Resets all animation tutorial triggers/bools to default state
    /// </summary>
    public void StartInactiveState()
    {
        this.anim.SetBool(dogHash, false);
        this.anim.SetBool(monkeyHash, false);
        this.anim.SetBool(mixedSetHash, false);
        this.anim.SetBool(letterHash, false);
    }
}
