// Stand-in for UnityEngine.TextGenerationSettings (Unity engine): the input of TextGenerator.Populate.
namespace UnityEngine
{
    /// <summary>
    /// Unity's struct also has color, lineSpacing, richText, pivot and overflow fields, which this
    /// stub lacks.
    /// </summary>
    public struct TextGenerationSettings
    {
        public Font font;
        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor textAnchor;
        public float scaleFactor;
        public bool resizeTextForBestFit;
        public int resizeTextMinSize;
        public int resizeTextMaxSize;
        public Vector2 generationExtents;
    }
}
