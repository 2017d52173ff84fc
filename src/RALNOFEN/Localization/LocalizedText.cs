using UnityEngine;

namespace RALNOFEN.Localization
{
    /// <summary>
    /// Sets the text of the label it sits on (or of the first label below it). The app runs in
    /// English, so the text given is shown as it is; without one the label's own text comes back.
    /// </summary>
    public class LocalizedText : MonoBehaviour
    {
        private TextLabel label;

        private TextLabel Label
        {
            get
            {
                if (label == null)
                {
                    label = TextLabel.Find(gameObject, false);
                }

                return label;
            }
        }

        /// <summary>The text the label shows now.</summary>
        public string CurrentText
        {
            get { return Label.Value; }
        }

        /// <summary>Shows <paramref name="text"/>; null shows the label's original text.</summary>
        public void SetText(string text)
        {
            Label.Value = text ?? Label.DefaultText;
        }

        /// <summary>Shows the label's original text again.</summary>
        public void ResetText()
        {
            Label.Value = Label.DefaultText;
        }

        private void Awake()
        {
            // Take the label's original text before anything changes it.
            _ = Label;
        }
    }
}
