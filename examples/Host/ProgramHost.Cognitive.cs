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

            // The quit button quits the battery, or, once it reads "Continue" at the task's end, goes on to the next stage;
            // the instructions panel holds their text, the feedback panel its picture.
            foreach (string scene in new[] { "ER40Scene", "Flanker", "RuleSwitch" })
            {
                setups[scene] = panel =>
                {
                    GetField<Component>(panel, "menuButton").gameObject.AddComponent<QuitAssessmentButton>();
                    Into(panel, "instructionsPanel", "instructionsText");
                    Into(panel, "feedbackPanel", "feedbackImage");
                };
            }

            // Flanker: the image panel holds the target (the middle arrow) between its flankers, two each side; the task
            // panel, shown only for each trial, holds the image panel and the answer buttons; the options panel, shown only
            // before the task, its options.
            Action<Component> flankerPanels = setups["Flanker"];
            setups["Flanker"] = panel =>
            {
                flankerPanels(panel);
                GameObject images = GetField<Component>(panel, "imagePanel").gameObject;
                var distractors = new Image[4];
                for (int i = 0; i < distractors.Length; i++)
                {
                    distractors[i] = Child(images, "distractor" + i).AddComponent<Image>();
                }
                Into(panel, "imagePanel", "target");
                GetField<Component>(panel, "target").transform.SetSiblingIndex(2);
                SetField(panel, "distractors", distractors);
                Into(panel, "taskPanel", "imagePanel", "leftButton", "rightButton");
                GetField<GameObject>(panel, "taskPanel").SetActive(false);
                Into(panel, "optionsPanel", "stimulusSelectDropdown", "cueDisplayTimeSlider", "cueDisplayTimeSliderNumber",
                    "usingJitterToggle");
            };

            // ER40: the task panel, shown only for each trial, holds the image panel with the face and the answer buttons.
            Action<Component> er40Panels = setups["ER40Scene"];
            setups["ER40Scene"] = panel =>
            {
                er40Panels(panel);
                Into(panel, "imagePanel", "target");
                Into(panel, "taskPanel", "imagePanel", "happyButton", "sadButton", "angryButton", "fearfulButton",
                    "neutralButton");
                GetField<GameObject>(panel, "taskPanel").SetActive(false);
            };

            // Rule switch: the task panel, shown only for each trial, holds the stimulus, the rule's name and the answer
            // buttons with their shapes; the options panel, shown only before the task, its options.
            Action<Component> ruleSwitchPanels = setups["RuleSwitch"];
            setups["RuleSwitch"] = panel =>
            {
                ruleSwitchPanels(panel);
                Into(panel, "leftButton", "leftShape");
                Into(panel, "rightButton", "rightShape");
                Into(panel, "taskPanel", "stim", "typeIndicator", "leftButton", "rightButton");
                GetField<GameObject>(panel, "taskPanel").SetActive(false);
                Into(panel, "optionsPanel", "stimulusSelectDropdown", "preTaskTimeSlider", "preTaskTimeSliderNumber");
            };

            // The n-back tutorial's image panel prefab: five stimulus slots, each an image on a backing with a caption.
            setups["nearTransferTask"] = panel =>
            {
                var prefab = GetField<GameObject>(panel, "tutorialSlideImagePanelComponent");
                var images = new Image[5];
                var backings = new Image[5];
                var parents = new RectTransform[5];
                var captions = new TMPro.TextMeshProUGUI[5];
                for (int i = 0; i < 5; i++)
                {
                    GameObject backing = Child(prefab, "imageBacking" + i);
                    backings[i] = backing.AddComponent<Image>();
                    parents[i] = (RectTransform)backing.transform;
                    images[i] = Child(backing, "image" + i).AddComponent<Image>();
                    captions[i] = Child(backing, "caption" + i).AddComponent<TMPro.TextMeshProUGUI>();
                }
                Jalvemex.TutorialSlideImagePanel imagePanel = prefab.AddComponent<Jalvemex.TutorialSlideImagePanel>();
                SetField(imagePanel, "images", images);
                SetField(imagePanel, "imageBackings", backings);
                SetField(imagePanel, "imageParents", parents);
                SetField(prefab.AddComponent<Jalvemex.TutorialSlideImagePanelText>(), "pictureTexts", captions);

                // The animal pictures (the default stimulus set) and the blank picture between them.
                var animals = GetField<SpriteStimulusSet>(panel, "nearTransferStimulusSetA");
                for (int i = 0; i < 8; i++)
                {
                    animals.stimuli.Add(new SpriteStimulus(NamedSprite("animal" + i), i));
                }
                animals.neutralStimulus = new SpriteStimulus(NamedSprite("blank"), -1);
            };

            // The on-screen keyboard: a key for each letter on its letter pad and for each digit 1-9 on its number pad.
            setups["LetterNumberSpan"] = panel =>
            {
                LetterNumberKeyboard keyboard = panel.GetComponentInChildren<LetterNumberKeyboard>(true);
                var keys = new List<LetterNumberKey>();
                foreach (char glyph in "ABCDEFGHIJKLMNOPQRSTUVWXYZ123456789")
                {
                    var pad = GetField<GameObject>(keyboard, char.IsDigit(glyph) ? "numberPad" : "letterPad");
                    GameObject key = Child(pad, glyph.ToString());
                    key.AddComponent<Button>();
                    LetterNumberKey letterNumberKey = key.AddComponent<LetterNumberKey>();
                    SetField(letterNumberKey, "keyGlyph", glyph);
                    keys.Add(letterNumberKey);
                }
                SetField(keyboard, "keys", keys.ToArray());
            };

            // The twelve Corsi blocks (labelled 1-9, A-C as the sequences name them), each a button whose image is the
            // block that lights up, with its number text; the distractor panel, shown only for a distractor, holds the
            // distractor's stimulus, drop spots and score, and its bones are the dog's drop spots.
            setups["CorsiTaskScene"] = panel =>
            {
                var blocks = new GameObject[12];
                for (int i = 0; i < blocks.Length; i++)
                {
                    blocks[i] = Child(panel.gameObject, "block" + "123456789ABC"[i]);
                    Image block = blocks[i].AddComponent<Image>();
                    blocks[i].AddComponent<Button>();
                    Child(blocks[i], "number").AddComponent<Text>();
                    SetField(blocks[i].AddComponent<Cognitive.CorsiBlocks.CorsiButtonController>(), "blockImage", block);
                }
                SetField(panel, "corsiButtonObjects", blocks);
                Into(panel, "distractorPanel", "distractorLeftDogBone", "distractorLeftBanana", "distractorRightDogBone",
                    "distractorRightBanana", "distractorStimulus", "distractorPercentCorrectDisplay");
                GetField<GameObject>(panel, "distractorPanel").SetActive(false);
                foreach (string bone in new[] { "distractorLeftDogBone", "distractorRightDogBone" })
                {
                    SetField(GetField<Component>(panel, bone), "isDogSpot", true);
                }
            };

            // Cancellation (D2): a canvas that hit-tests taps; the stats panel holds its title and text; the quit button
            // quits or, once it reads "Continue", goes on; the trial builder shares the engine's assessment panel (a column
            // of rows) and next button, and builds each row from the letter/picture button prefab; the stimulus set's
            // eight pictures.
            setups["D2"] = panel =>
            {
                panel.gameObject.AddComponent<Canvas>();
                panel.gameObject.AddComponent<GraphicRaycaster>();
                Into(panel, "statsPanel", "statsTitleField", "statsTextArea");
                GetField<Component>(panel, "menuButton").gameObject.AddComponent<D2QuitButton>();

                var builder = GetField<D2TrialBuilder>(panel, "trialBuilder");
                foreach (string field in new[] { "assessmentPanel", "nextButton", "d2Button" })
                {
                    UnityEngine.Object.Destroy(GetField<GameObject>(builder, field));
                }
                var assessmentPanel = GetField<GameObject>(panel, "assessmentPanel");
                assessmentPanel.AddComponent<VerticalLayoutGroup>();
                SetField(builder, "assessmentPanel", assessmentPanel);
                SetField(builder, "nextButton", GetField<Component>(panel, "nextButton").gameObject);

                GameObject button = UnityEngine.StandIn.Placeholders.Create("d2Button");
                RectTransform rect = button.AddComponent<RectTransform>();
                rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
                button.tag = "CancellationButton";
                button.AddComponent<Image>();
                button.AddComponent<Outline>();
                button.AddComponent<D2Button>();
                button.AddComponent<RowSlot>();
                SetField(builder, "d2Button", button);

                // The stimulus set's pictures (Dogs and Monkeys): the dog and monkey targets and three distractors of each.
                var sprites = new Sprite[8];
                for (int i = 0; i < sprites.Length; i++)
                {
                    sprites[i] = NamedSprite(((D2StimulusSet.D2Stim)i).ToString());
                }
                SetField(GetField<D2StimulusSet>(panel, "stimulusSet"), "_spriteSet", sprites);
            };
        }

        private static Sprite NamedSprite(string name)
        {
            Sprite sprite = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero);
            sprite.name = name;
            return sprite;
        }

        // Stands in for a row's horizontal layout, which the stand-in doesn't compute: a button sits beside the one before
        // it, so that a tap hit-tested at its centre lands on it alone.
        private sealed class RowSlot : MonoBehaviour
        {
            private void Start()
            {
                float x = 0f;
                for (int i = 0; i < transform.GetSiblingIndex(); i++)
                {
                    x += ((RectTransform)transform.parent.GetChild(i)).rect.width;
                }
                ((RectTransform)transform).anchoredPosition = new Vector2(x, 0f);
            }
        }
    }
}
