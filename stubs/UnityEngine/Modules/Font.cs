// Stand-in for UnityEngine.Font (Unity engine): a font asset; only held and handed to Text.font, nothing is rendered.
namespace UnityEngine
{
    public class Font : Object
    {
        public Font()
        {
        }
    }
}
