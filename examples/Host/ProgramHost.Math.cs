using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using PasatPlusTraining;
using ZENTANOR;
using EvvoNexMagnitude;
using NumericalStroop;
using EvvoNexNumberLine;
using IxtaVo;
using UnityEngine.StandIn;

namespace Host
{
    // The math and executive-function tasks' scenes: what their scene files hold that the code relies on.
    public static partial class ProgramHost
    {
        static partial void SetupMath(Dictionary<string, Action<Component>> setups)
        {
            // PASAT+: the start button's label is its child; the multiple-choice panel holds its controller and one
            // answer button for each sum from 6 to 15 (a label and, after the button's own image, a border image); the
            // other cue and response panels each hold their controller. Each panel shows only while a block uses it.
            setups["PASATPlusScene"] = panel =>
            {
                var startButton = GetField<Button>(panel, "startButton");
                GetField<TMP_Text>(panel, "startButtonText").transform.SetParent(startButton.transform, false);
                var choicePanel = GetField<GameObject>(panel, "multipleChoiceResponsePanel");
                var choices = choicePanel.AddComponent<PasatMultipleChoiceSelectResponse>();
                SetField(choices, "multipleChoiceButtons", AnswerButtons(choicePanel, "answerButton", 10));
                SetField(panel, "multipleChoiceResponseController", choices);
                Into(panel, "singleCuePanel", "singleCueController");
                Into(panel, "dividedCuePanel", "dividedCueController");
                Into(panel, "numPadResponsePanel", "numPadResponseController");
                foreach (string part in new[] { "singleCuePanel", "dividedCuePanel", "numPadResponsePanel", "multipleChoiceResponsePanel" })
                {
                    GetField<GameObject>(panel, part).SetActive(false);
                }
            };

            // PASAT+ training: the views hold deeper structure than placeholders reach. The tutorial and the task share one
            // equation; each tutorial animation group has the keyframes that the tutorial plays by name; the response
            // buttons answer 5 and up.
            setups["PASATPlusTrainingScene"] = panel =>
            {
                var elements = GetField<PasatPlusTrainingControllerViewElements>(panel, "controllerViewElements");
                Fresh<PasatPlusTrainingIntroElements>(elements.introView, "elements");
                var tutorial = Fresh<PasatPlusTutorialElements>(elements.tutorialView, "elements");
                foreach ((string group, string ids) in TutorialKeyframes)
                {
                    var keyframes = GetField<TKeyframeGroup>(tutorial, group);
                    foreach (string id in ids.Split(' '))
                    {
                        Child(keyframes.gameObject, id).AddComponent<TKeyframe>().id = id;
                    }
                    keyframes.EditorUpdateList();
                }
                PasatPlusEquationSequence equation = tutorial.equationSequence;
                PasatPlusStimulusAffordanceElements stimulus = elements.stimulusElements;
                foreach (string part in new[] { "numberLeft", "operatorPlus", "numberRight", "operatorEquals", "numberAnswer", "numberDrop", "numberSlide", "meteorite", "equationSequence" })
                {
                    SetField(stimulus, part, part == "equationSequence" ? equation : GetField<object>(equation, part));
                }
                PasatPlusResponseAffordanceElements response = elements.responseElements;
                response.buttons = new List<Button>(AnswerButtons(response.buttonsContainer, "answerButton", 6));
                TutorialFeedbackViewElements feedback = elements.tutorialFeedbackElements;
                feedback.buttonLabel.transform.SetParent(feedback.button.transform, false);
            };

            // Magnitude comparison: a canvas above the cards; the engine's task (inside its task panel, which shows only while
            // the practice or the test runs) and card stacks, each with its card prefab; the number sets to choose from,
            // whole numbers and fractions.
            setups["MagnitudeComparisonTaskScene"] = panel =>
            {
                panel.gameObject.AddComponent<Canvas>();
                var controller = GetField<MagnitudeComparisonControllerViewElements>(panel, "controllerViewElements");
                var engine = NumberSetEngine<MagnitudeComparisonEngine>(controller);
                MagnitudeComparisonTask task = GetField<MagnitudeComparisonTask>(engine, "task");
                foreach (string stack in new[] { "leftCardStack", "rightCardStack" })
                {
                    FreshPrefab<MagnitudeComparisonCard>(GetField<MagnitudeComparisonCardStack>(task, stack), "CardPrefab");
                }
            };

            // Numerical Stroop: as magnitude comparison; each card's small and large image groups have a spot for each of
            // up to nine animals.
            setups["NumericalStroopTaskScene"] = panel =>
            {
                panel.gameObject.AddComponent<Canvas>();
                var controller = GetField<NumericalStroopControllerViewElements>(panel, "controllerViewElements");
                var engine = Fresh<NumericalStroopEngine>(controller, "tempTaskEngine");
                Into(engine, "taskPanel", "task");
                NumericalStroopTask task = GetField<NumericalStroopTask>(engine, "task");
                foreach (string stack in new[] { "leftCardStack", "rightCardStack" })
                {
                    var card = FreshPrefab<NumericalStroopCard>(GetField<NumericalStroopCardStack>(task, stack), "CardPrefab");
                    foreach (string group in new[] { "smallImagesGroup", "largeImagesGroup" })
                    {
                        for (int i = 0; i < 9; i++)
                        {
                            Child(GetField<GameObject>(card, group), "Spot" + i).AddComponent<Image>();
                        }
                    }
                }
            };

            // Number line: a canvas above; the engine's task, inside its task panel as magnitude comparison's, fills the
            // screen, with the card stack 100 above its centre and a line 1000 wide centred below it (its left end its
            // position, its border image over it); the card prefab; the number sets to choose from, whole numbers and
            // fractions.
            setups["NumberLineTaskScene"] = panel =>
            {
                panel.gameObject.AddComponent<Canvas>();
                var controller = GetField<NumberLineControllerViewElements>(panel, "controllerViewElements");
                var engine = NumberSetEngine<NumberLineEngine>(controller);
                NumberLineTask task = GetField<NumberLineTask>(engine, "task");
                task.gameObject.AddComponent<RectTransform>();
                var stack = GetField<NumberLineCardStack>(task, "cardStack");
                Place(stack.gameObject.AddComponent<RectTransform>(), new Vector2(0.5f, 0.5f), new Vector2(0f, 100f), new Vector2(100f, 100f));
                FreshPrefab<NumberLineCard>(stack, "CardPrefab");
                var line = GetField<EvvoNexNumberLine.NumberLine>(task, "numberLine");
                Place(line.gameObject.AddComponent<RectTransform>(), new Vector2(0f, 0.5f), new Vector2(-500f, 0f), new Vector2(1000f, 20f));
                Place(GetField<RectTransform>(line, "imageBorderRT"), new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(1000f, 20f));
            };

            // Running span: the keyboard has a key for each of the nine pictures of each set; the sliding display shows the
            // keyboard's pictures; the answer slots are the engine's input slot, an image.
            setups["RunningSpanTaskScene"] = panel =>
            {
                var controller = GetField<RunningSpanControllerViewElements>(panel, "controllerViewElements");
                var engine = Fresh<RunningSpanEngine>(controller, "tempTaskEngine");
                RunningSpanKeyboard keyboard = engine.keyboard;
                keyboard.images = new Image[9];
                for (int i = 0; i < keyboard.images.Length; i++)
                {
                    GameObject key = Child(keyboard.gameObject, "key" + i);
                    keyboard.images[i] = key.AddComponent<Image>();
                    key.AddComponent<Button>();
                }
                foreach (string set in new[] { "animals", "fruitsAndVeggies" })
                {
                    var pictures = new Sprite[keyboard.images.Length];
                    for (int i = 0; i < pictures.Length; i++)
                    {
                        pictures[i] = Sprite.Create(new Texture2D(64, 64), new Rect(0, 0, 64, 64), Vector2.zero);
                        pictures[i].name = set + i;
                    }
                    SetField(keyboard.pictureSet, set, pictures);
                }
                keyboard.gameObject.SetActive(false);
                Relink(GetField<RunningSpanSlidingDisplay>(engine, "slidingDisplay"), "keyboard", keyboard);
                var slot = GetField<GameObject>(engine, "inputSlot");
                slot.AddComponent<Image>();
                Relink(GetField<RunningSpanScrollView>(engine, "scrollView"), "inputSlot", slot);
            };
        }

        // The engine of a task on whole numbers or fractions, as magnitude comparison's and the number line's: fresh under
        // the controller, its task inside its task panel, the number sets to choose from.
        private static T NumberSetEngine<T>(Component controller) where T : Component
        {
            var engine = Fresh<T>(controller, "tempTaskEngine");
            Into(engine, "taskPanel", "task");
            var numberSet = GetField<TMP_Dropdown>(engine, "numberSetDropdown");
            numberSet.options.Add(new TMP_Dropdown.OptionData("Whole Numbers"));
            numberSet.options.Add(new TMP_Dropdown.OptionData("Fractions"));
            return engine;
        }

        // The keyframes of each PASAT+ tutorial animation group, by the names the tutorial plays.
        private static readonly (string group, string ids)[] TutorialKeyframes =
        {
            ("ufoKeyframes", "start over-left over-plus over-right over-equals over-answer return slide2 drop dodge recover offscreen"),
            ("ufoBeamKeyframes", "up-instant down up"),
            ("meteoriteKeyframes", "offscreen drop rolloff"),
            ("numLeftKeyframes", "highlight default fade-out default-instant"),
            ("plusKeyframes", "highlight default default-instant"),
            ("numRightKeyframes", "highlight default default-instant"),
            ("equalsKeyframes", "highlight default default-instant"),
            ("numAnswersKeyframes", "highlight default fade-out default-instant"),
            ("responseKeyframes", "in offscreen-instant"),
        };

        // A component of the field's type on a new child of the owner, in place of the field's placeholder, so that the
        // placeholders under it reach as deep as a scene's structure does.
        private static T Fresh<T>(Component owner, string field) where T : Component
        {
            T fresh = Child(owner.gameObject, field).AddComponent<T>();
            Relink(owner, field, fresh);
            return fresh;
        }

        // Points the field at what the scene links it to, in place of its placeholder object.
        private static void Relink(Component owner, string field, UnityEngine.Object linked)
        {
            var placeholder = GetField<UnityEngine.Object>(owner, field);
            GameObject placeholderObject = placeholder as GameObject ?? ((Component)placeholder).gameObject;
            placeholderObject.SetActive(false);
            UnityEngine.Object.Destroy(placeholderObject);
            SetField(owner, field, linked);
        }

        // A rectangle at the centre of its parent's, with the given pivot, offset and size.
        private static void Place(RectTransform rect, Vector2 pivot, Vector2 position, Vector2 size)
        {
            rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.pivot = pivot;
            rect.anchoredPosition = position;
            rect.sizeDelta = size;
        }

        // A prefab (outside the scene, as a placeholder prefab is) holding a component of the field's type, in place of the
        // field's placeholder, so that the placeholders under it reach as deep as the prefab's structure does.
        private static T FreshPrefab<T>(Component owner, string field) where T : Component
        {
            T fresh = Placeholders.Create(field).AddComponent<T>();
            SetField(owner, field, fresh);
            return fresh;
        }

        // Buttons with an image, a border image and a label child each.
        private static Button[] AnswerButtons(GameObject parent, string name, int count)
        {
            var buttons = new Button[count];
            for (int i = 0; i < count; i++)
            {
                GameObject go = Child(parent, name + i);
                go.AddComponent<Image>();
                Child(go, "Border").AddComponent<Image>();
                Child(go, "Label").AddComponent<TextMeshProUGUI>();
                buttons[i] = go.AddComponent<Button>();
            }
            return buttons;
        }
    }
}
