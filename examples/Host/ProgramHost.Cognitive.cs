using System;
using System.Collections.Generic;
using Cognitive.DogsAndMonkeys;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    // The cognitive tasks' scenes: what their scene files hold that the code relies on.
    public static partial class ProgramHost
    {
        static partial void SetupCognitive(Dictionary<string, Action<Component>> setups)
        {
            // The stats panel hides itself (its own object) when its button starts the next run.
            setups["DogsAndMonkeysTaskScene"] = panel =>
            {
                DogsAndMonkeysStats stats = panel.GetComponentInChildren<DogsAndMonkeysStats>(true);
                SetField(stats, "panelRoot", stats.gameObject);
            };

            // The quit button quits the battery, or, once it reads "Continue" at the task's end, goes on to the next stage.
            foreach (string scene in new[] { "ER40Scene", "Flanker", "RuleSwitch" })
            {
                setups[scene] = panel => ((Component)FieldValue(panel, "menuButton")).gameObject.AddComponent<QuitAssessmentButton>();
            }

            // The on-screen keyboard: a key for each letter on its letter pad and for each digit 1-9 on its number pad.
            setups["LetterNumberSpan"] = panel =>
            {
                LetterNumberKeyboard keyboard = panel.GetComponentInChildren<LetterNumberKeyboard>(true);
                var keys = new List<LetterNumberKey>();
                foreach (char glyph in "ABCDEFGHIJKLMNOPQRSTUVWXYZ123456789")
                {
                    var pad = (GameObject)FieldValue(keyboard, char.IsDigit(glyph) ? "numberPad" : "letterPad");
                    GameObject key = Child(pad, glyph.ToString());
                    key.AddComponent<Button>();
                    LetterNumberKey letterNumberKey = key.AddComponent<LetterNumberKey>();
                    SetField(letterNumberKey, "keyGlyph", glyph);
                    keys.Add(letterNumberKey);
                }
                SetField(keyboard, "keys", keys.ToArray());
            };
        }

        private static object FieldValue(object component, string field)
        {
            return component.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public
                | System.Reflection.BindingFlags.NonPublic).GetValue(component);
        }
    }
}
