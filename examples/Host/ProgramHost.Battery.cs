using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    // The battery model's scenes: what their scene files hold that the code relies on.
    public static partial class ProgramHost
    {
        static partial void SetupBattery(Dictionary<string, Action<Component>> setups)
        {
            // The stage list is the content of a scroll view: ScrollRect > Viewport > Content (a vertical layout).
            setups["BatteryEditorScene"] = panel =>
            {
                GameObject scroll = Child(panel.gameObject, "batteryStageScrollView");
                GameObject viewport = Child(scroll, "Viewport");
                GameObject content = Child(viewport, "batteryStageScrollArea");
                content.AddComponent<VerticalLayoutGroup>();
                ScrollRect scrollRect = scroll.AddComponent<ScrollRect>();
                scrollRect.viewport = (RectTransform)viewport.transform;
                SetField(scrollRect, "m_Content", content.transform);
                SetField(panel, "batteryStageScrollArea", content);
            };
        }
    }
}
