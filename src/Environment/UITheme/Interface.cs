/*
 * Shared opaque theme colors for normal and highlighted internal text.
 */
using UnityEngine;

namespace Theme
{
    public static class Interface
    {
        public static readonly Color InternalTextNormal = new Color32(50, 50, 50, 255);
        public static readonly Color InternalTextHighlight = new Color32(214, 92, 0, 255);
    }
}
