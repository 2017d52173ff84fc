/*
 * Fixed swipe-task colors: light grey shading at 0.9, green targets, blue non-targets and white
 * standard elements.
 */
using UnityEngine;

namespace Theme
{
    public static class SwipeTasks 
    {
        public static readonly Color Shading = new Color(0.9f, 0.9f, 0.9f);

        public static readonly Color TargetColor = Color.green;
        public static readonly Color NonTargetColor = Color.blue;

        public static readonly Color StandardColor = Color.white;
    }
}
