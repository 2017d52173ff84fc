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

            // The pod calibration page shows and hides its inputs with the row (label and field) that holds each.
            setups["SettingsMenuScene"] = panel =>
            {
                InRows(GetField(panel, "podCalibrationPanel"), "slmChannelDropdown", "ipInputField", "userNameInputField",
                    "passwordInputField", "calibrationChannelText", "micCalibrationInputField", "calibrationErrorInputField",
                    "calibrationFileDropdown", "calibrationCompareFileDropdown", "calibrationErrorText", "comparisonErrorText",
                    "validationErrorText");

                // The visual calibration page shows four Gabor patches, of falling contrast.
                Component visual = GetField(panel, "visualCalibrationPanel");
                var gabors = new Gabor[4];
                for (int i = 0; i < gabors.Length; i++)
                {
                    GameObject patch = Child(visual.gameObject, "gabor" + i);
                    ((RectTransform)patch.transform).sizeDelta = new Vector2(128, 128);
                    gabors[i] = patch.AddComponent<Gabor>();
                }
                SetField(visual, "gabors", gabors);
            };
        }

        private static Component GetField(Component component, string field)
        {
            for (Type t = component.GetType(); t != null; t = t.BaseType)
            {
                System.Reflection.FieldInfo info = t.GetField(field, System.Reflection.BindingFlags.Instance
                    | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
                if (info != null)
                {
                    return (Component)info.GetValue(component);
                }
            }
            throw new ArgumentException($"{component.GetType().Name} has no field {field}");
        }

        // Moves each field's object into a row of its own (named after the field), under the parent it had.
        private static void InRows(Component owner, params string[] fields)
        {
            foreach (string field in fields)
            {
                GameObject element = GetField(owner, field).gameObject;
                GameObject row = Child(element.transform.parent.gameObject, field + "Row");
                element.transform.SetParent(row.transform, false);
            }
        }
    }
}
