namespace NumericalStroop
{
using UnityEngine;
using UnityEngine.UI;
public class ProgressBar : MonoBehaviour
{
    [SerializeField]
    private Image progress;

    // This will either fill the progress bar with color or empty it.
    public void ChangeFillPercent(float percentFilled)
    {
        // Unity clamps fillAmount to 0..1, so values outside that range pin the bar.
        progress.fillAmount = percentFilled;
    }
}
}
