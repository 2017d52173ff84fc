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

                // The add-stage panel, closed until addSpecialButton opens it, holds the stage type, the new stage's
                // fields and its submit and cancel buttons.
                var addStage = GetField<Component>(panel, "addSpecialPanelControl");
                Into(addStage, "addSpecialPanel", "typeDropdown", "widgetPanel", "submitButton", "cancelButton");
                GetField<GameObject>(addStage, "addSpecialPanel").SetActive(false);
            };

            // The pod calibration page shows and hides its inputs with the row (label and field) that holds each.
            setups["SettingsMenuScene"] = panel =>
            {
                InRows(GetField<Component>(panel, "podCalibrationPanel"), "slmChannelDropdown", "ipInputField", "userNameInputField",
                    "passwordInputField", "calibrationChannelText", "micCalibrationInputField", "calibrationErrorInputField",
                    "calibrationFileDropdown", "calibrationCompareFileDropdown", "calibrationErrorText", "comparisonErrorText",
                    "validationErrorText");

                // The visual calibration page shows four Gabor patches, of falling contrast.
                Component visual = GetField<Component>(panel, "visualCalibrationPanel");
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

        // Moves each field's object into a row of its own (named after the field), under the parent it had.
        private static void InRows(Component owner, params string[] fields)
        {
            foreach (string field in fields)
            {
                GameObject element = GetField<Component>(owner, field).gameObject;
                GameObject row = Child(element.transform.parent.gameObject, field + "Row");
                element.transform.SetParent(row.transform, false);
            }
        }
    }
}
