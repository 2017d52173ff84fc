// Stand-in for UnityEngine.TextGenerator (Unity engine): lays text out to find the font size used. No font files are
// read: every glyph is taken as 0.5 em wide and a line as 1.15 em high, words wrap at spaces (and a word longer than a
// line breaks), so the best-fit size is deterministic from the text and the extents.
namespace UnityEngine
{
    public class TextGenerator
    {
        private const float GlyphWidth = 0.5f;
        private const float LineHeight = 1.15f;

        private string m_LastText;
        private TextGenerationSettings m_LastSettings;
        private bool m_Valid;

        public int fontSizeUsedForBestFit { get; private set; }

        public void Invalidate()
        {
            m_Valid = false;
        }

        public bool Populate(string str, TextGenerationSettings settings)
        {
            str = str ?? "";
            if (m_Valid && str == m_LastText && settings.Equals(m_LastSettings))
            {
                return true;
            }
            float scale = settings.scaleFactor > 0f ? settings.scaleFactor : 1f;
            int size = settings.fontSize;
            if (settings.resizeTextForBestFit)
            {
                size = settings.resizeTextMaxSize;
                while (size > settings.resizeTextMinSize && !Fits(str, size * scale, settings.generationExtents * scale))
                {
                    size--;
                }
            }
            fontSizeUsedForBestFit = size;
            m_LastText = str;
            m_LastSettings = settings;
            m_Valid = true;
            return true;
        }

        private static bool Fits(string text, float size, Vector2 extents)
        {
            int perLine = Mathf.FloorToInt(extents.x / (size * GlyphWidth));
            if (perLine < 1)
            {
                return text.Length == 0;
            }
            int lines = 0;
            foreach (string paragraph in text.Split('\n'))
            {
                lines++;
                int used = 0;
                foreach (string word in paragraph.Split(' '))
                {
                    int needed = used == 0 ? word.Length : used + 1 + word.Length;
                    if (needed <= perLine)
                    {
                        used = needed;
                        continue;
                    }
                    if (used > 0)
                    {
                        lines++;
                    }
                    lines += (word.Length - 1) / perLine;
                    used = word.Length - (word.Length - 1) / perLine * perLine;
                }
            }
            return lines * size * LineHeight <= extents.y;
        }
    }
}
