using UnityEngine;

public class DialogueTrigger : MonoBehaviour
{
    public Dialogue dialogue;

    [SerializeField]
    private DialogueManager dialogueManager;

    public void TriggerDialogue(Stimuli.SpaceRaceTutorialStageInfo tutorialStageInfo)
    {
        // If the dialogue manager has not been set, then find it.
        if (dialogueManager != null)
        {
            // An assigned manager is used directly.
            dialogueManager.StartDialogue( dialogue, tutorialStageInfo );
        }
        else
        {
            // Otherwise the scene is searched on every call. If none exists, FindObjectOfType
            // returns null and this call throws.
            FindObjectOfType<DialogueManager>().StartDialogue( dialogue, tutorialStageInfo );
        }
    }
}
