using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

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

            // The digit sequence task's keypad: a button a digit, labelled with it, in the order of the digits.
            setups["DigitSequenceTaskScene"] = panel =>
            {
                var keys = new Button[10];
                for (int digit = 0; digit < keys.Length; digit++)
                {
                    GameObject key = Child(panel.gameObject, "numberButton" + digit);
                    keys[digit] = key.AddComponent<Button>();
                    Child(key, "Text").AddComponent<Text>().text = digit.ToString();
                }
                SetField(panel, "numberButtons", keys);
            };

            // The CRM grid: a row of eight number buttons for each color (blueButtons0 ... greenButtons7).
            setups["CRMGridTaskScene"] = panel =>
            {
                foreach (string row in new[] { "blueButtons", "redButtons", "whiteButtons", "greenButtons" })
                {
                    var buttons = new Button[8];
                    for (int i = 0; i < buttons.Length; i++)
                    {
                        buttons[i] = Child(panel.gameObject, row + i).AddComponent<Button>();
                    }
                    Type rowType = panel.GetType().GetField(row, BindingFlags.Instance | BindingFlags.NonPublic).FieldType;
                    SetField(panel, row, Activator.CreateInstance(rowType, new object[] { buttons }));
                }
            };

            // The pipes task's prefabs: each pipe a button with its image and its (hidden) number, each label a text.
            setups["PipesScene"] = panel =>
            {
                foreach (string pipe in new[] { "ukPipe", "lrPipe", "tbPipe", "ltPipe", "lbPipe", "rtPipe", "rbPipe" })
                {
                    GameObject prefab = Placeholders.Create(pipe);
                    prefab.AddComponent<RectTransform>();
                    prefab.AddComponent<Image>();
                    prefab.AddComponent<Button>();
                    Child(prefab, "Text").AddComponent<Text>();
                    SetField(panel, pipe, prefab);
                }
                GameObject label = Placeholders.Create("colorLabel");
                label.AddComponent<RectTransform>();
                label.AddComponent<Text>();
                SetField(panel, "colorLabel", label);
            };

            // The dichotic sentences task: a button for each of the six sentences, labelled with it by the task.
            setups["DichoticSentencesTaskScene"] = panel =>
            {
                var sentences = new Button[6];
                for (int i = 0; i < sentences.Length; i++)
                {
                    GameObject sentence = Child(panel.gameObject, "sentenceButton" + i);
                    sentences[i] = sentence.AddComponent<Button>();
                    Child(sentence, "Text").AddComponent<Text>();
                }
                SetField(panel, "taskButtons", sentences);
            };
        }
    }
}
