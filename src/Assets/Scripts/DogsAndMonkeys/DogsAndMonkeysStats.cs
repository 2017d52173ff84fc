/*
 * Shows one panel whose title, body and button label are set on each call, and hides it again when
 * the button is pressed, then calls engine.Play. DisplayInstructions picks text by stage,
 * DisplayStats formats scores, and DisplayEnd shows a closing message. All three go through Show,
 * so the same button resumes the engine whatever screen is up.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Cognitive.DogsAndMonkeys
{
    /// <summary>
    /// The panel between the trial runs of the dogs-and-monkeys task: each stage's instructions, then the end
    /// screen (with the scores when the stage asks for them). Its button starts the next run.
    /// </summary>
    public class DogsAndMonkeysStats : MonoBehaviour
    {
        [Header("Engine References")]
        [SerializeField] private DogsAndMonkeysEngine engine;

        [Header("UI Elements")]
        [SerializeField] private GameObject panelRoot;
        [SerializeField] private Text titleText;
        [SerializeField] private Text bodyText;
        [SerializeField] private Button continueButton;
        [SerializeField] private Text continueButtonText;

        /// <summary>
        /// The two rules are shared by the single-rule stages and the mixed stages, which show both
        /// rules on separate lines.
        /// </summary>
        private const string SameSideRule = "When you see the dog, tap the button on the same side as the dog.";
        private const string OppositeSideRule = "When you see the monkey, tap the button on the opposite side from the monkey.";

        private void Awake()
        {
            continueButton.onClick.AddListener(Continue);
        }

        public void DisplayInstructions(DogsAndMonkeysEngine.Stage stage)
        {
            switch (stage)
            {
                case DogsAndMonkeysEngine.Stage.Title:
                    Show("Dogs and Monkeys", "Tap the buttons as quickly and accurately as you can.", "Begin");
                    break;
                case DogsAndMonkeysEngine.Stage.TargetPractice:
                    Show("Dogs: Practice", SameSideRule, "Practice");
                    break;
                case DogsAndMonkeysEngine.Stage.Target:
                    Show("Dogs", SameSideRule, "Play");
                    break;
                case DogsAndMonkeysEngine.Stage.NonTargetPractice:
                    Show("Monkeys: Practice", OppositeSideRule, "Practice");
                    break;
                case DogsAndMonkeysEngine.Stage.NonTarget:
                    Show("Monkeys", OppositeSideRule, "Play");
                    break;
                case DogsAndMonkeysEngine.Stage.MixedPractice:
                    Show("Dogs and Monkeys: Practice", SameSideRule + "\n" + OppositeSideRule, "Practice");
                    break;
                case DogsAndMonkeysEngine.Stage.Mixed:
                    Show("Dogs and Monkeys", SameSideRule + "\n" + OppositeSideRule, "Play");
                    break;
                // A stage without a case only logs an error and leaves the panel as it was.
                default:
                    Debug.LogError($"No instructions for stage {stage}");
                    break;
            }
        }

        /// <summary>
        /// Accuracies are fractions shown with P0, so 0.875 becomes about 88%. Reaction times are
        /// in seconds with two decimals, so 0.4567 shows as 0.46.
        /// </summary>
        public void DisplayStats(double targetAccuracy, double nonTargetAccuracy, double targetReactionTime, double nonTargetReactionTime)
        {
            Show("Done!",
                $"Dogs: {targetAccuracy:P0} correct, {targetReactionTime:F2} s average\n" +
                $"Monkeys: {nonTargetAccuracy:P0} correct, {nonTargetReactionTime:F2} s average",
                "Continue");
        }

        public void DisplayEnd()
        {
            Show("Done!", "You have finished the task.", "Continue");
        }

        private void Show(string title, string body, string buttonLabel)
        {
            titleText.text = title;
            bodyText.text = body;
            continueButtonText.text = buttonLabel;
            panelRoot.SetActive(true);
        }

        private void Continue()
        {
            // The panel is hidden before Play, so the next run starts with the panel out of the
            // way.
            panelRoot.SetActive(false);
            engine.Play();
        }
    }
}
