/*
 * Shows progress by writing a 0–1 fraction into the serialized Image's fillAmount.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProgressBar : MonoBehaviour {
    [SerializeField] private Image progress;
    public void ChangeFillPercent(float percentFilled) {
        progress.fillAmount = percentFilled;
    }
}
