using RALNOFEN.Scripting;
using Stimuli;
using UnityEngine;
using UnityEngine.UI;

namespace RALNOFEN.UI.Panels
{
    /// <summary>
    /// The battery's progress bar on a task screen. It shows only when the battery has progress options: the
    /// bar fills to the progress variable's share of the maximum progress, with the percentage if the options ask for it.
    /// </summary>
    public class ProgressBarUI : MonoBehaviour
    {
        [SerializeField]
        private Image fillImage = null;

        [SerializeField]
        private Text progressText = null;

        /// <summary>Shows or hides the bar, and fills it from the progress variable of <paramref name="scriptContext"/>.</summary>
        public void ApplyConfiguration(GlobalRuntimeContext scriptContext)
        {
            if (!BatteryManager.HasConfiguration<ProgressConfigurationOptions>())
            {
                gameObject.SetActive(false);
                return;
            }

            ProgressConfigurationOptions options = BatteryManager.GetConfiguration<ProgressConfigurationOptions>();
            string key = options.CurProgressKey;
            double progress = 0.0;
            if (!string.IsNullOrWhiteSpace(key) && scriptContext != null && scriptContext.VariableExists(key))
            {
                progress = scriptContext.GetExistingValue<double>(key);
            }
            else
            {
                Debug.LogError($"Progress variable \"{key}\" does not exist.");
            }

            float fraction = options.MaxProgress > 0.0 ? Mathf.Clamp01((float)(progress / options.MaxProgress)) : 0f;

            gameObject.SetActive(true);
            fillImage.fillAmount = fraction;
            progressText.gameObject.SetActive(options.ShowProgressText);
            progressText.text = $"{Mathf.RoundToInt(100f * fraction)}%";
        }
    }
}
