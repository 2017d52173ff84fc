using System;
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
    // The auditory task scenes: what their scene files hold that the code relies on.
    public static partial class ProgramHost
    {
        static partial void SetupAuditory(Dictionary<string, Action<Component>> setups)
        {
            // The swipe task's stack of cards behind the one that is dragged: the last waits off screen.
            setups["SwipeTaskScene"] = panel =>
            {
                var cards = new StimulusContainerFrame[3];
                for (int i = 0; i < cards.Length; i++)
                {
                    cards[i] = Child(panel.gameObject, "fakeStimulusContainer" + i).AddComponent<StimulusContainerFrame>();
                }
                SetField(panel, "fakeStimulusContainers", cards);
            };
        }
    }
}
