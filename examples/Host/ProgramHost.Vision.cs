using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    // The perceptual-learning and vision scenes: what their scene files and prefabs hold that the code relies on.
    public static partial class ProgramHost
    {
        static partial void SetupVision(Dictionary<string, Action<Component>> setups)
        {
            // The TL masker prefab is a box of seven bars, each a TL stimulus (TLMaskStimulus.SetBoxFeatures).
            setups["PLTLTaskScene"] = panel =>
            {
                var masker = GetField<GameObject>(panel, "tlMaskerTemplate");
                TLStimulus[] bars = Enumerable.Range(0, 7).Select(i => Child(masker, "bar" + i).AddComponent<TLStimulus>()).ToArray();
                SetField(masker.GetComponent<TLMaskStimulus>(), "tlStimuli", bars);
            };

            // The contour scenes: the Gabor field and the feedback are UI layers over the whole panel, in which the Gabor
            // prefab and the feedback prefabs (coins, cross) are placed from the lower left corner; the field's distractor
            // prefab holds its Gabor distractor.
            Action<Component> contour = panel =>
            {
                foreach (string layer in new[] { "gaborContainer", "feedbackContainer" })
                {
                    var rect = (RectTransform)Child(panel.gameObject, layer).transform;
                    rect.anchorMin = Vector2.zero;
                    rect.anchorMax = Vector2.one;
                    rect.sizeDelta = Vector2.zero;
                    SetField(panel, layer, rect);
                }
                var gabor = GetField<GameObject>(panel, "gaborTemplate").GetComponent<RectTransform>();
                gabor.anchorMin = Vector2.zero;
                gabor.anchorMax = Vector2.zero;
                foreach (string prefab in new[] { "goldCoin", "silverCoin", "bronzeCoin", "xMark" })
                {
                    GetField<GameObject>(panel, prefab).AddComponent<RectTransform>();
                }
                GameObject distractor = Resources.Load<GameObject>("Prefabs/GaborDistractor");
                if (distractor.GetComponents<Vision.GaborDistractor>().Length == 0)
                {
                    distractor.AddComponent<Vision.GaborDistractor>();
                }
                var cell = distractor.GetComponent<RectTransform>();
                cell.anchorMin = Vector2.zero;
                cell.anchorMax = Vector2.zero;
            };
            setups["VisionContourTaskScene"] = contour;
            setups["VisionContourTutorialScene"] = contour;

            // The luminance calibration: the step types (linear: a step size; logarithmic: a factor and the steps to it),
            // the starting luminance and the number of steps; the factor's field and label sit in their container.
            setups["PLLuminanceScene"] = panel =>
            {
                var stepType = GetField<Dropdown>(panel, "stepTypeDropDown");
                stepType.options.Add(new Dropdown.OptionData("Linear"));
                stepType.options.Add(new Dropdown.OptionData("Logarithmic"));
                GetField<InputField>(panel, "startingLuminanceInputField").text = "1";
                GetField<InputField>(panel, "stepCountInputField").text = "10";
                Into(panel, "stepFactorContainer", "stepFactorInputField", "stepFactorInputFieldLabel");
            };
        }

    }
}
