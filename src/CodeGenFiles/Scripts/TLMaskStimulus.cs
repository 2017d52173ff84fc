/*
 * Lays out a set of TL child stimuli that stretch over this mask. It gives them either a fixed box
 * pattern or randomized overlaid features. Initialize stretches each child to the mask's full
 * rectangle.
 */
using UnityEngine;
using UnityEngine.UI;

public class TLMaskStimulus : MonoBehaviour
{
    [SerializeField] private TLStimulus[] tlStimuli;

    private RectTransform rt;
    /// <summary>
    /// Fetched lazily, so it also works when read before Awake.
    /// </summary>
    public RectTransform RectTransform 
    { 
      get
      {
        if (rt == null)
        {
          rt = GetComponent<RectTransform>();
        }
        return rt;
      }
    }

    private void Awake ()
    {
      rt = GetComponent<RectTransform>();
    }

    public void Initialize ()
    {
      foreach (TLStimulus tls in tlStimuli)
      {
        tls.RectTransform.anchorMin = Vector2.zero;
        tls.RectTransform.anchorMax = Vector2.one;
        tls.RectTransform.sizeDelta = Vector2.zero;
      }
    }

    /// <summary>
    /// Needs at least seven entries. All bars get color 0 and fixed offsets of -1, 0 or 1 with
    /// rotations of 0, 90 or 180 degrees.
    /// </summary>
    public void SetBoxFeatures (float barWidth)
    {
      tlStimuli[0].SetFeatures(0f, 0f, 0f, barWidth);
      tlStimuli[1].SetFeatures(0f, 0f, 90f, barWidth);
      tlStimuli[2].SetFeatures(0f, -1f, 0f, barWidth);
      tlStimuli[3].SetFeatures(0f, 1f, 0f, barWidth);
      tlStimuli[4].SetFeatures(0f, -1f, 180f, barWidth);
      tlStimuli[5].SetFeatures(0f, 1f, 180f, barWidth);
      tlStimuli[6].SetFeatures(0f, 0f, 0f, barWidth);
    }

    /// <summary>
    /// The first entry is the target and uses targetRotationExtent; every later one is a
    /// distractor. Colors alternate 1 and 0 from a random start.
    /// </summary>
    public void SetOverlayedFeatures (float offsetExtent, float targetRotationExtent, float distractorRotationExtent,
      bool distractorFlipped, float barWidth)
    {
      bool firstColor = Random.value < .5f;
      bool targetMode = true;
      foreach (TLStimulus tls in tlStimuli)
      {
        // Gives a uniform spread of plus or minus the extent. Example: extent 10 and Random.value
        // 0.25 give (1-0.5)*10 = 5 degrees.
        float randomness = (1f - 2f * Random.value) * (targetMode ? targetRotationExtent : distractorRotationExtent);
        float flipper = distractorFlipped && !targetMode ? 180f : 0f;
        // The integer Random.Range(-1, 2) yields -1, 0 or 1, so the vertical bar sits at one of
        // three positions.
        tls.SetFeatures(firstColor ? 1f : 0f, offsetExtent * Random.Range(-1, 2), flipper + randomness, barWidth);
        firstColor = !firstColor;
        targetMode = false;
      }
    }

}
