using UnityEngine;

namespace RALNOFEN.Localization
{
    /// <summary>
    /// Sets the caption of the button it sits on (its first label, which is made if the button has
    /// none). The app runs in English, so the text given is shown as it is.
    /// </summary>
    public class LocalizedButton : MonoBehaviour
    {
        private TextLabel label;

        private TextLabel Label
        {
            get
            {
                if (label == null)
                {
                    label = TextLabel.Find(gameObject, true);
                }

                return label;
            }
        }

        /// <summary>Shows <paramref name="text"/> as the caption; null shows the original caption.</summary>
        public void SetText(string text)
        {
            Label.Value = text ?? Label.DefaultText;
        }

        private void Awake()
        {
            _ = Label;
        }
    }
}
