/*
 * Shows queued dialogue sentences one per DisplayNextDialogue call and opens or closes the box
 * through the animator's IsDialogueOpen bool. Tutorial mode is on when both the start button and
 * the tutorial engine references are set. In that mode sentences come from the stage info's
 * dialogue elements, and Update polls the engine's correct and incorrect answer flags each frame
 * to reopen the box. EndDialogue empties the queue, sets dialogueEnded and, in tutorial mode,
 * advances the battery stage. Awake must run before StartDialogue because it creates the queue.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DialogueManager : MonoBehaviour
{
    [Header("Engine References")]
    [SerializeField] private SpaceRaceEngineTutorial spaceRaceEngineTutorial;

    [Header("Pipes Panel Reference")]
    [SerializeField] private GameObject pipesPanelTutorial;

    [Header("Text References")]
    [SerializeField] private Text nameText;
    [SerializeField] private Text dialogueText;

    [Header("Button References")]
    [SerializeField] private Button startDialogueButton;

    [Header("Animator Reference")]
    [SerializeField] private Animator dialogueAnimator;

    [Header("Image References")]
    [SerializeField] private RawImage chiefImage;

    /// <summary>
    /// Cleared by both StartDialogue and EndDialogue, so sentences never carry over between
    /// dialogues.
    /// </summary>
    private Queue<string> dialogueSentences;

    public bool dialogueEnded;
    public bool dialogueEndedQuitting; // This flag tells the manager when a player decides to end the tutorial early.

    // Create animator parameter string.
    static readonly string isDialogueOpenAnimator = "IsDialogueOpen";

    void Awake()
    {
        dialogueSentences = new Queue<string>();
        chiefImage.gameObject.SetActive(false);
    }

    void Update()
    {
        if (dialogueEnded ) {
            // Wait for the dialogue animation to run.
            if ( dialogueAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime > 1 && IsTutorial() && !dialogueEndedQuitting) {
                dialogueEnded = false;
            }
        }

        // Keeps the box open on every frame while the engine flags a wrong answer.
        // DisplayNextDialogue later closes it and clears that flag.
        if (IsTutorial() && spaceRaceEngineTutorial.incorrectTutorialAnswer)
        {
            dialogueAnimator.SetBool(isDialogueOpenAnimator, true);
            chiefImage.gameObject.SetActive(true);
        }

        if (IsTutorial() && spaceRaceEngineTutorial.correctTutorialAnswers)
        {
            // A path pipe after the guide's last line leaves the last line shown.
            if (dialogueSentences.Count > 0)
            {
                dialogueText.text = dialogueSentences.Dequeue();
            }

            dialogueAnimator.SetBool(isDialogueOpenAnimator, true);
            chiefImage.gameObject.SetActive(true);
            // Clearing the flag makes each correct answer advance exactly one sentence.
            spaceRaceEngineTutorial.correctTutorialAnswers = false;
        }
    }

    public void StartDialogue(Dialogue dialogueToStart, Stimuli.SpaceRaceTutorialStageInfo tutorialStageInfo)
    {
        // Resetting here lets a restarted dialogue's end be cleared again by Update.
        dialogueEndedQuitting = false;

        chiefImage.gameObject.SetActive(true);
        dialogueAnimator.SetBool(isDialogueOpenAnimator, true);

        nameText.text = dialogueToStart.name;

        dialogueSentences.Clear();

        if (IsTutorial())
        {
            startDialogueButton.gameObject.SetActive(false);
            pipesPanelTutorial.gameObject.SetActive(true);
            spaceRaceEngineTutorial.UnhighlightBoard();
            spaceRaceEngineTutorial.UnhighlightBoost();

            foreach (var element in tutorialStageInfo.DialogueTexts) 
            {
                // Stage elements of any other type are skipped.
                var dialogueStageElement = element as Stimuli.SpaceRaceDialogueStageElement;

                if (dialogueStageElement != null)
                {
                    dialogueSentences.Enqueue(dialogueStageElement.DialogueText);
                }
            }

            DisplayNextDialogue();
            // In tutorial mode the Dialogue supplies only the name; its dialogueContents are not
            // queued.
            return;
        }

        foreach (var sentence in dialogueToStart.dialogueContents)
        {
            dialogueSentences.Enqueue(sentence);
        }

        DisplayNextDialogue();
    }

    /// <summary>
    /// An empty queue ends the dialogue. With a wrong-answer flag set in tutorial mode, the box
    /// closes without dequeuing, so the same sentence is shown next.
    /// </summary>
    public void DisplayNextDialogue()
    {
        if(dialogueSentences.Count == 0)
        {
            EndDialogue();
            return;
        }

        if (IsTutorial() && spaceRaceEngineTutorial.incorrectTutorialAnswer)
        {
            dialogueAnimator.SetBool(isDialogueOpenAnimator, false);
            chiefImage.gameObject.SetActive(false);
            spaceRaceEngineTutorial.incorrectTutorialAnswer = false;
            return;
        }

        string sentence = dialogueSentences.Dequeue();
        dialogueText.text = sentence;
    }

    public void EndDialogue()
    {
        dialogueSentences.Clear();
        dialogueAnimator.SetBool(isDialogueOpenAnimator, false);
        chiefImage.gameObject.SetActive(false);
        dialogueEnded = true;

        if (IsTutorial())
        {
            pipesPanelTutorial.gameObject.SetActive(false);
            spaceRaceEngineTutorial.correctTutorialAnswers = false;
            startDialogueButton.gameObject.SetActive(false);

            // Advances the battery stage once per tutorial dialogue end.
            BatteryManager.AdvanceBatteryStage();

            Debug.Log("Ending Dialogue");
        }

        Debug.Log("Ending Dialogue");
    }

    bool IsTutorial()
    {
        // Both references must be assigned; either one missing makes every tutorial branch
        // inactive.
        return startDialogueButton != null && spaceRaceEngineTutorial != null;
    }
}
