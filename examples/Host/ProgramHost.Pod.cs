using System;
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
    // The pod's scenes: what their scene files hold that the code relies on.
    public static partial class ProgramHost
    {
        static partial void SetupPod(Dictionary<string, Action<Component>> setups)
        {
            // The abort and retry buttons sit in the panels that the initialization shows or hides.
            setups["PodInitializationScene"] = panel =>
            {
                foreach (string name in new[] { "abortButton", "retryButton" })
                {
                    panel.transform.Find(name).SetParent(panel.transform.Find(name + "Panel"), false);
                }
            };

            setups["PodYesNoTaskScene"] = ErrorAndEngagementPanels;
            setups["PodOpenIntervalTaskScene"] = ErrorAndEngagementPanels;

            // Each answer button holds its label.
            setups["PodCustomSelectionTaskScene"] = panel =>
            {
                for (int i = 1; i <= 4; i++)
                {
                    panel.transform.Find($"button{i}Text").SetParent(panel.transform.Find($"button{i}"), false);
                }
            };
        }
    }
}
