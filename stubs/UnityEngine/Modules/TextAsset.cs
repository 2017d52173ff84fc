// Stand-in for UnityEngine.TextAsset (Unity engine): the bytes of a data file, and their UTF-8 text.
using System;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly byte[] content;

        public TextAsset()
            : this(string.Empty)
        {
        }

        public TextAsset(string text)
        {
            content = Encoding.UTF8.GetBytes(text ?? string.Empty);
        }

        internal TextAsset(byte[] bytes)
        {
            content = bytes ?? Array.Empty<byte>();
        }

        // The file decoded as UTF-8, without a byte-order mark.
        public string text
        {
            get
            {
                bool bom = content.Length >= 3 && content[0] == 0xEF && content[1] == 0xBB && content[2] == 0xBF;
                return bom ? Encoding.UTF8.GetString(content, 3, content.Length - 3) : Encoding.UTF8.GetString(content);
            }
        }

        public byte[] bytes => (byte[])content.Clone();

        public override string ToString()
        {
            return text;
        }
    }
}
