using System;
using System.Collections.Generic;
using System.Linq;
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
            setups["PipesScene"] = PipePrefabs;

            // The space race: the pipes' prefabs, the track (the racers at its start, the finish line at its end), the dialogue
            // box and the boards of the races, each cell a digit in rows of eight: on the path, its pipe type solved and as shown.
            setups["SpaceRaceScene"] = panel =>
            {
                PipePrefabs(panel);
                foreach (string racer in new[] { "charlieRacer", "tigerRacer", "baronRacer" })
                {
                    GetField<GameObject>(panel, racer).transform.localPosition = new Vector3(0, -300, 0);
                }
                GetField<GameObject>(panel, "finishLine").transform.localPosition = new Vector3(0, 300, 0);
                // One dialogue box, the race's (no tutorial's), which every dialogue of the race and of its distraction task
                // opens; the placeholders that it replaces go before the scene wakes.
                var dialogue = GetField<DialogueManager>(panel, "dialogueManager");
                Relink(dialogue, "spaceRaceEngineTutorial", null);
                foreach (string trigger in new[] { "dialogueTrigger", "dialogueTriggerNextRaces", "dialogueTriggerWonRace", "dialogueTriggerLostRace", "dialogueTriggerWonAllRaces", "dialogueTriggerPressBoostButton" })
                {
                    Relink(GetField<DialogueTrigger>(panel, trigger), "dialogueManager", dialogue);
                }
                var distraction = GetField<DistractionTaskEngine>(panel, "distractionTaskEngine");
                Relink(distraction, "dialogueManager", dialogue);
                Relink(GetField<DialogueTrigger>(distraction, "dialogueTriggerWrongDistraction"), "dialogueManager", dialogue);
                string[,] boards =
                {
                    { "00000000 11111111 00000000 00000000", "14412435 44444444 15344335 11514350", "04521535 44445554 15045334 13405143" },
                    { "11110000 00011111 00000000 00000000", "44434220 03514444 10233004 40354242", "45525112 00435555 30233314 41345352" },
                    { "11000000 01000111 01111100 00000000", "43034451 05523244 41444040 50225324", "51115542 04400054 53455152 52135334" },
                    { "00000000 00000000 11111111 00000000", "00412412 25042413 44444444 34303110", "00402520 14341533 55454545 35211213" },
                    { "00000000 00000000 00011111 11110000", "21104011 21035430 21224444 44401000", "11034132 12034502 31105454 55400031" },
                    { "00000000 01111100 01000111 11000000", "53523533 02444340 35310144 40350554", "52412511 01554151 24211255 43241544" },
                };
                string[] fields = { "boardLevelsCellCorrect", "boardLevelsCorrect", "boardLevelsCurrent" };
                for (int part = 0; part < fields.Length; part++)
                {
                    var assets = new TextAsset[boards.GetLength(0)];
                    for (int board = 0; board < assets.Length; board++)
                    {
                        IEnumerable<string> cells = boards[board, part].Replace(" ", "").Select(c => part == 0 ? (c == '1' ? "true" : "false") : c.ToString());
                        assets[board] = new TextAsset("[" + string.Join(",", cells) + "]");
                    }
                    SetField(panel, fields[part], assets);
                }
            };

            setups["YesNoTaskScene"] = ErrorAndEngagementPanels;
            setups["OpenIntervalTaskScene"] = ErrorAndEngagementPanels;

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

        /// <summary>
        /// The yes/no and open interval tasks, auditory and pod: the error message and its confirm button sit in the error
        /// panel, the lapse question and its answers in the engagement panel, each of which the task shows or hides.
        /// </summary>
        private static void ErrorAndEngagementPanels(Component panel)
        {
            Into(panel, "errorTextPanel", "errorText", "errorConfirmButton");
            Into(panel, "engagementPanel", "engagementTitleText", "engagementBodyText", "engagementYesButton", "engagementNoButton");
        }

        /// <summary>The pipe tasks' prefabs: each pipe a button with its image and its (hidden) number, each label a text.</summary>
        private static void PipePrefabs(Component panel)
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
        }
    }
}
