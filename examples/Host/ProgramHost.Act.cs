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
            // The pen and eraser buttons each show an icon and a label in children of their own; the example image panel
            // holds the image in its container (which turns and mirrors it) and the separator beside it.
            setups["DrawingScene"] = panel =>
            {
                foreach (string button in new[] { "penButton", "eraserButton" })
                {
                    var target = (Button)ActField(panel, button);
                    Child(target.gameObject, "Icon").AddComponent<Image>();
                    Child(target.gameObject, "Label").AddComponent<Text>();
                }
                Into(panel, "exampleImageContainerTransform", "exampleImage");
                Into(panel, "exampleImagePanel", "exampleImageContainerTransform", "exampleImageSeparator");
            };

            // The guide's box has a button that shows its next line.
            setups["SpaceRaceTutorialScene"] = panel =>
            {
                var guide = (DialogueManager)ActField(panel, "dialogueManager");
                Child(guide.gameObject, "nextDialogueButton").AddComponent<Button>().onClick.AddListener(guide.DisplayNextDialogue);
            };

            // The four answer choices of a knowledge-builder question; the feedback, round and done panels are their
            // own containers (shown through the container, hidden through the panel).
            setups["KnowledgeBuildersScene"] = panel =>
            {
                var view = (KnowledgeBuilder.KnowledgeBuilderControllerViewElements)ActField(panel, "viewElements");
                view.trialFeedbackViewElements.container = view.trialFeedbackViewElements.transform;
                view.preTrialFeedbackViewElements.container = view.preTrialFeedbackViewElements.transform;
                view.doneTaskViewElements.container = view.doneTaskViewElements.transform;
                for (int i = 1; i <= 4; i++)
                {
                    GameObject item = Child(view.choicesElements.container.gameObject, "choice" + i);
                    view.choicesElements.itemElements.Add(item.AddComponent<KnowledgeBuilder.KBChoiceItemElements>());
                }
            };

            // The word list's four answer buttons of a multiple-choice word, each labelled by a text of its own.
            setups["WordListScene"] = panel =>
            {
                var answers = new Button[4];
                for (int i = 0; i < answers.Length; i++)
                {
                    answers[i] = Child(panel.gameObject, "answerButton" + (i + 1)).AddComponent<Button>();
                    Child(answers[i].gameObject, "Text").AddComponent<Text>();
                }
                SetField(panel, "answerButtons", answers);
            };
        }

        private static object ActField(Component panel, string field) => panel.GetType()
            .GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(panel);
    }
}
