using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RALNOFEN.Localization
{
    /// <summary>
    /// The text label (uGUI <see cref="Text"/> or <see cref="TMP_Text"/>) that a localized component
    /// writes to, and the text the label had before it was first localized.
    /// </summary>
    internal sealed class TextLabel
    {
        private readonly Text text;
        private readonly TMP_Text tmpText;

        public string DefaultText { get; }

        private TextLabel(Text text, TMP_Text tmpText)
        {
            this.text = text;
            this.tmpText = tmpText;
            DefaultText = Value;
        }

        public string Value
        {
            get { return text != null ? text.text : tmpText.text; }
            set
            {
                if (text != null)
                {
                    text.text = value;
                }
                else
                {
                    tmpText.text = value;
                }
            }
        }

        /// <summary>
        /// Finds the label on <paramref name="owner"/>, else among its children (inactive ones too),
        /// else adds one: a Text on the owner itself, or on a new child when <paramref name="labelInChild"/>.
        /// </summary>
        public static TextLabel Find(GameObject owner, bool labelInChild)
        {
            TextLabel label = FindAmong(owner.GetComponents<MaskableGraphic>())
                ?? FindAmong(owner.GetComponentsInChildren<MaskableGraphic>(true));
            if (label != null)
            {
                return label;
            }

            GameObject holder = owner;
            if (labelInChild)
            {
                holder = new GameObject("Text");
                holder.transform.SetParent(owner.transform, false);
            }

            return new TextLabel(holder.AddComponent<Text>(), null);
        }

        private static TextLabel FindAmong(MaskableGraphic[] graphics)
        {
            foreach (MaskableGraphic graphic in graphics)
            {
                if (graphic is Text uguiText)
                {
                    return new TextLabel(uguiText, null);
                }

                if (graphic is TMP_Text tmp)
                {
                    return new TextLabel(null, tmp);
                }
            }

            return null;
        }
    }
}
