using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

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
                var masker = (GameObject)panel.GetType().GetField("tlMaskerTemplate",
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(panel);
                TLStimulus[] bars = Enumerable.Range(0, 7).Select(i => Child(masker, "bar" + i).AddComponent<TLStimulus>()).ToArray();
                SetField(masker.GetComponent<TLMaskStimulus>(), "tlStimuli", bars);
            };
        }
    }
}
