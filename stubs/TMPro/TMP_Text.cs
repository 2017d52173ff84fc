// Stand-in for TMPro.TMP_Text (TextMeshPro package): a text label keeping its text and size settings.
// Unlike TMP's abstract class it can be added itself, so that blank placeholders for TMP_Text fields can be made.
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : MaskableGraphic
    {
        private string m_Text = "";
        private float m_FontSizeMax = 72f;

        public virtual string text
        {
            get { return m_Text; }
            set
            {
                if (value == m_Text)
                {
                    return;
                }
                m_Text = value;
                SetVerticesDirty();
            }
        }

        public float fontSizeMax
        {
            get { return m_FontSizeMax; }
            set { m_FontSizeMax = value; SetVerticesDirty(); }
        }

        public void SetText(string sourceText, bool syncTextInputBox = true)
        {
            text = sourceText;
        }
    }
}
