// Stand-in for UnityEngine.UI.Text (uGUI package): a legacy text label. It keeps its text and font settings (Unity's
// defaults: size 14, upper-left, best fit 10..40); cachedTextGenerator measures with a fixed-metric font.
namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        private string m_Text = "";
        private int m_FontSize = 14;
        private TextAnchor m_Alignment = TextAnchor.UpperLeft;
        private Font m_Font;
        private FontStyle m_FontStyle = FontStyle.Normal;
        private bool m_BestFit;
        private int m_MinSize = 10;
        private int m_MaxSize = 40;
        private TextGenerator m_Generator;

        public virtual string text
        {
            get { return m_Text; }
            set
            {
                string v = value ?? "";
                if (v == m_Text)
                {
                    return;
                }
                m_Text = v;
                // Unity also marks the layout dirty on a text change, as on a size or font change;
                // the setters here mark only the vertices.
                SetVerticesDirty();
            }
        }

        public int fontSize
        {
            get { return m_FontSize; }
            set { m_FontSize = value; SetVerticesDirty(); }
        }

        public TextAnchor alignment
        {
            get { return m_Alignment; }
            set { m_Alignment = value; SetVerticesDirty(); }
        }

        public Font font
        {
            get { return m_Font; }
            set { m_Font = value; SetVerticesDirty(); }
        }

        public FontStyle fontStyle
        {
            get { return m_FontStyle; }
            set { m_FontStyle = value; SetVerticesDirty(); }
        }

        public bool resizeTextForBestFit
        {
            get { return m_BestFit; }
            set { m_BestFit = value; SetVerticesDirty(); }
        }

        public int resizeTextMinSize
        {
            get { return m_MinSize; }
            set { m_MinSize = value; SetVerticesDirty(); }
        }

        public int resizeTextMaxSize
        {
            get { return m_MaxSize; }
            set { m_MaxSize = value; SetVerticesDirty(); }
        }

        public TextGenerator cachedTextGenerator
        {
            get
            {
                if (m_Generator == null)
                {
                    m_Generator = new TextGenerator();
                }
                return m_Generator;
            }
        }

        public TextGenerationSettings GetGenerationSettings(Vector2 extents)
        {
            // The scale factor is fixed at 1 here, where Unity passes the text's pixelsPerUnit,
            // which follows the canvas scale.
            return new TextGenerationSettings
            {
                font = m_Font,
                fontSize = m_FontSize,
                fontStyle = m_FontStyle,
                textAnchor = m_Alignment,
                scaleFactor = 1f,
                resizeTextForBestFit = m_BestFit,
                resizeTextMinSize = m_MinSize,
                resizeTextMaxSize = m_MaxSize,
                generationExtents = extents,
            };
        }
    }
}
