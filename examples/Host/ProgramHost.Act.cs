using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    // The ACT tasks' scenes: what their scene files hold that the code relies on.
    public static partial class ProgramHost
    {
        static partial void SetupAct(Dictionary<string, Action<Component>> setups)
        {
            // The pen and eraser buttons each show an icon and a label in children of their own.
            setups["DrawingScene"] = panel =>
            {
                foreach (string button in new[] { "penButton", "eraserButton" })
                {
                    var target = (Button)panel.GetType().GetField(button, System.Reflection.BindingFlags.Instance
                        | System.Reflection.BindingFlags.NonPublic).GetValue(panel);
                    Child(target.gameObject, "Icon").AddComponent<Image>();
                    Child(target.gameObject, "Label").AddComponent<Text>();
                }
            };
        }
    }
}
