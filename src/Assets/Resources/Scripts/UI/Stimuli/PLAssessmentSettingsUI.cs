/*
 * Edits a clone of a local PL assessment stage's assessment on two tab panels, General and
 * Algorithm. Each tab rebuilds its widgets from the clone through PLStimulusView whenever it is
 * shown. LoadLocalAssessmentInfo must run before the tabs or the save, run and cancel buttons are
 * used, because they read the clone and the stage. Initialize supplies the MenuManager used to run
 * tests and to leave. Saving writes the clone back by serializing and deserializing, and leaving
 * compares serialized text to find unsaved edits.
 */
using UnityEngine;
using UnityEngine.UI;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.UI.Panels;
using Stimuli.PL;

/// <summary>
/// The editor of a local PL assessment: shows the stage's assessment (task and algorithm tabs) for editing,
/// writes it back into the stage, and runs it as a test.
/// </summary>
public class PLAssessmentSettingsUI : ModePanel
{
    /// <summary>
    /// MAX stands for no tab: GetSubFrame maps it to null, so SetFrameActive has no old panel to
    /// hide.
    /// </summary>
    public enum AssessmentSettingsFrame
    {
        General,
        Algorithm,
        MAX
    }

    [Header("Engine References")]
    [SerializeField] PLStimulusView stimulusView;

    [Header("Panels")]
    [SerializeField] AsssessmentSettingsPanel generalSettingsPanel;
    [SerializeField] AsssessmentSettingsPanel algorithmSettingsPanel;

    [Header("Assessment Tab Buttons")]
    [SerializeField] Button generalSettingsButton;
    [SerializeField] Button algorithmSettingsButton;

    [Header("Assessment Modify Buttons")]
    [SerializeField] Button saveButton;
    [SerializeField] Button runButton;
    [SerializeField] Button cancelButton;

    private MenuManager menuManager;

    // the edited copy, and the stage it is written back into
    private PLAssessmentInfo assessment;
    private LocalPLAssessmentStageInfo localAssessmentInfo;

    /// <summary>
    /// Starting at MAX means the first SetFrameActive call has no earlier panel to close.
    /// </summary>
    private AssessmentSettingsFrame currentFrame = AssessmentSettingsFrame.MAX;

    void Awake()
    {
        // Each tab click destroys the panel's old widgets before spawning them again from the
        // current clone.
        generalSettingsButton.onClick.AddListener(() =>
        {
            ClearWidgetArea(generalSettingsPanel.WidgetArea);
            SetFrameActive(AssessmentSettingsFrame.General);
            stimulusView.VisualizeTask(assessment, generalSettingsPanel.WidgetArea);
        });
        algorithmSettingsButton.onClick.AddListener(() =>
        {
            ClearWidgetArea(algorithmSettingsPanel.WidgetArea);
            SetFrameActive(AssessmentSettingsFrame.Algorithm);
            stimulusView.VisualizeAlgorithm(assessment, algorithmSettingsPanel.WidgetArea);
        });

        saveButton.onClick.AddListener(SaveAssessmentPressed);
        runButton.onClick.AddListener(RunAssessmentPressed);
        cancelButton.onClick.AddListener(DonePressed);
    }

    public void Initialize(MenuManager menuManager)
    {
        this.menuManager = menuManager;
    }

    public void LoadLocalAssessmentInfo(LocalPLAssessmentStageInfo localAssessmentInfo)
    {
        this.localAssessmentInfo = localAssessmentInfo;
        // The editor works on a clone, so edits stay out of the stage until Save, or a Yes answer
        // on leaving, writes them back.
        assessment = localAssessmentInfo.PLAssessmentInfo.Clone();
        SetFrameActive(AssessmentSettingsFrame.General);
        stimulusView.VisualizeTask(assessment, generalSettingsPanel.WidgetArea);
    }

    /// <summary>
    /// Both areas are emptied and currentFrame is reset to MAX, so General reopens as if fresh. The
    /// task is drawn only if an assessment has been loaded.
    /// </summary>
    public override void FocusAcquired()
    {
        ClearWidgetArea(generalSettingsPanel.WidgetArea);
        ClearWidgetArea(algorithmSettingsPanel.WidgetArea);
        currentFrame = AssessmentSettingsFrame.MAX;
        SetFrameActive(AssessmentSettingsFrame.General);
        if (assessment != null)
        {
            stimulusView.VisualizeTask(assessment, generalSettingsPanel.WidgetArea);
        }
    }

    /// <summary>
    /// Leaves no tab selected and both panels hidden. The clone is kept, so FocusAcquired can draw
    /// it again.
    /// </summary>
    public override void FocusLost()
    {
        ClearWidgetArea(generalSettingsPanel.WidgetArea);
        ClearWidgetArea(algorithmSettingsPanel.WidgetArea);
        currentFrame = AssessmentSettingsFrame.MAX;
        generalSettingsPanel.gameObject.SetActive(false);
        algorithmSettingsPanel.gameObject.SetActive(false);
    }

    /// <summary>
    /// The old panel is looked up before currentFrame changes. Reselecting the same panel neither
    /// hides nor reshows it, but it still gets FocusAcquired. For example, going from General to
    /// Algorithm gives General FocusLost and hides it, then shows and focuses Algorithm.
    /// </summary>
    private void SetFrameActive(AssessmentSettingsFrame frame)
    {
        AsssessmentSettingsPanel newFrame = GetSubFrame(frame);
        AsssessmentSettingsPanel oldFrame = GetSubFrame(currentFrame);
        currentFrame = frame;

        if (oldFrame != newFrame)
        {
            if (oldFrame != null)
            {
                oldFrame.FocusLost();
                oldFrame.gameObject.SetActive(false);
            }
            newFrame.gameObject.SetActive(true);
        }
        newFrame.FocusAcquired();

        UpdateButtonState(generalSettingsButton, AssessmentSettingsFrame.General);
        UpdateButtonState(algorithmSettingsButton, AssessmentSettingsFrame.Algorithm);
    }

    private void UpdateButtonState(Button button, AssessmentSettingsFrame frame)
    {
        // The open tab is made non-interactable, so clicking it again does nothing, while the
        // other tab stays clickable.
        Theme.Tabs.TabButtonState state = frame == currentFrame ? Theme.Tabs.TabButtonState.Selected : Theme.Tabs.TabButtonState.Enabled;
        button.interactable = state == Theme.Tabs.TabButtonState.Enabled;
        button.GetComponent<Image>().color = Theme.Tabs.GetButtonColor(state);
        button.GetComponentInChildren<Text>().color = Theme.Tabs.GetButtonTextColor(state);
    }

    private AsssessmentSettingsPanel GetSubFrame(AssessmentSettingsFrame frame)
    {
        switch (frame)
        {
            case AssessmentSettingsFrame.General:
                return generalSettingsPanel;
            case AssessmentSettingsFrame.Algorithm:
                return algorithmSettingsPanel;
            default:
                return null;
        }
    }

    private void ClearWidgetArea(Transform container)
    {
        // Unity's Destroy takes effect at the end of the frame, so the children are still there
        // while the loop walks them.
        foreach (Transform child in container)
        {
            Destroy(child.gameObject);
        }
    }

    private bool HasUnsavedChanges()
    {
        // Edits are found by comparing the serialized text of the stage and the clone, so any
        // change that serializes the same counts as no change.
        return localAssessmentInfo.PLAssessmentInfo.Serialize().ToString(false) != assessment.Serialize().ToString(false);
    }

    private void SaveAssessmentPressed()
    {
        // The clone is copied into the stage's existing object, so the stage keeps its own
        // instance and the editor keeps editing its clone.
        localAssessmentInfo.PLAssessmentInfo.Deserialize(assessment.Serialize());
        ModalDialog.ShowSimpleModal(ModalDialog.Mode.INFORM, "Assessment Updated", "Your local PL assessment has been successfully updated.");
    }

    private void RunAssessmentPressed()
    {
        // The test runs the clone, so unsaved edits are tested without being saved.
        BatteryManager.RunTestPLAssessment(assessment, menuManager);
    }

    private void DonePressed()
    {
        if (!HasUnsavedChanges())
        {
            menuManager.PopWindowState();
            return;
        }

        // Yes saves as Save does and then leaves, No leaves without saving, and any other answer
        // keeps the editor open.
        ModalDialog.ShowSimpleModal(ModalDialog.Mode.YES_NO_CANCEL, "Unsaved Changes",
            "This assessment appears to have unsaved changes.  Would you like to save before leaving the editor?",
            response =>
            {
                switch (response)
                {
                    case ModalDialog.Response.Yes:
                        localAssessmentInfo.PLAssessmentInfo.Deserialize(assessment.Serialize());
                        menuManager.PopWindowState();
                        break;
                    case ModalDialog.Response.No:
                        menuManager.PopWindowState();
                        break;
                    default:
                        // cancelled: stay in the editor
                        break;
                }
            });
    }
}
