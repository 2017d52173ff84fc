/*
 * Provides a tabbed editor for one assessment, with four sub-panels: general, stimulus, transforms
 * and algorithm. LoadAssessmentInfo or LoadLocalAssessmentInfo stores a clone to edit. Tab buttons
 * call SetFrameActive, which swaps the visible sub-panel and recolours the tabs, and each tab
 * clears its widget area before stimulusView redraws it. Saving writes the clone back into a local
 * stage, or stores it as a shared assessment through AssessmentSerialization, and any overwrite
 * confirmation is routed to ModalDialogListener. Initialize must supply the MenuManager before
 * Done, Run or Visualize are used.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

using Object = UnityEngine.Object;

using RALNOFEN.Artemis.Stimuli;
using RALNOFEN.IO;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.UI.Panels;
using Serialization;
using Stimuli;
using Theme;

public class AssessmentSettingsUI : ModePanel
{

    /// <summary>
    /// MAX is a sentinel, not a tab. It bounds the loops over frames and, stored in currentFrame,
    /// means that no sub-panel is active; GetSubFrame maps it to null.
    /// </summary>
    public enum AssessmentSettingsFrame
    {
        General,
        Stimulus,
        Transforms,
        Algorithm,
        MAX
    }

    // Cached references for UI Elements
    [Header("Engine References")]
    [SerializeField] PARTStimulusView stimulusView = null;

    // Panels
    [Header("Panels")]
    [SerializeField] AsssessmentSettingsPanel generalSettingsPanel;
    /// <summary>
    /// Only the stimulus panel is the dropdown subclass, because that tab must let the user pick
    /// one stimulus out of the collection.
    /// </summary>
    [SerializeField] AsssessmentStimuliSettingsPanel stimulusSettingsPanel;
    [SerializeField] AsssessmentSettingsPanel transformsSettingsPanel;
    [SerializeField] AsssessmentSettingsPanel algorithmSettingsPanel;
    
    // Buttons
    [Header("Assessment Tab Buttons")]
    [SerializeField] Button generalSettingsButton;
    [SerializeField] Button stimulusSettingsButton;
    [SerializeField] Button transformsSettingsButton;
    [SerializeField] Button algorithmSettingsButton;

    // Buttons
    [Header("Assessment Modify Buttons")]
    [SerializeField] Button saveButton;
    [SerializeField] Button runButton;
    [SerializeField] Button visualizeButton;
    [SerializeField] Button cancelButton;
    [SerializeField] Button exportButton;


    // engine references
    private MenuManager menuManager;

    // Non-UI class variables
    AssessmentInfo assessment;
    /// <summary>
    /// Holds MAX whenever no tab is showing. Awake and FocusLost reset it to MAX, so the next
    /// SetFrameActive finds no old frame to hide.
    /// </summary>
    private AssessmentSettingsFrame currentFrame;

    // for deciding whether the user needs to be reminded to save on leaving the window & what options to appear if they do
    LocalAssessmentStageInfo localAssessmentInfo = null;

    #region functionality

    #region Primary

    void Awake()
    {
        currentFrame = AssessmentSettingsFrame.MAX;

        // set button responses
        generalSettingsButton.interactable = false;
        // The general tab starts non-interactive. After that, UpdateButtonState sets
        // interactability from the selected frame.
        generalSettingsButton.onClick.AddListener(() => SetFrameActive(AssessmentSettingsFrame.General));
        stimulusSettingsButton.onClick.AddListener(StimuliButtonPressed);
        // Each press clears the area before redrawing, so repeated presses do not stack duplicate
        // widgets.
        transformsSettingsButton.onClick.AddListener(() =>
        {
            ClearWidgetArea(transformsSettingsPanel.WidgetArea);
            SetFrameActive(AssessmentSettingsFrame.Transforms);
            stimulusView.VisualizeTransforms(assessment.StimulusCollection, transformsSettingsPanel.WidgetArea);
        });

        algorithmSettingsButton.onClick.AddListener(() =>
        {
            ClearWidgetArea(algorithmSettingsPanel.WidgetArea);
            SetFrameActive(AssessmentSettingsFrame.Algorithm);
            stimulusView.VisualizeAlgorithm(assessment, algorithmSettingsPanel.WidgetArea);
        });

        saveButton.onClick.AddListener(SaveAssessmentPressed);
        exportButton.onClick.AddListener(ExportAssessmentPressed);
        runButton.onClick.AddListener(RunAssessmentPressed);

        cancelButton.onClick.AddListener(DonePressed);
        visualizeButton.onClick.AddListener(VisualizeAssessmentPressed);

        // initialize members
        assessment = null;
    }

    /// <summary>
    /// menuManager is used only by Done, Run, Visualize and the modal save flow, so this must run
    /// before any of those buttons is pressed.
    /// </summary>
    public void Initialize(MenuManager menuManager)
    {
        this.menuManager = menuManager;
    }

    /// <summary>
    /// Set a <c>SubFrame</c> <c>SetActive</c>, inactivating others, and update the button's appearances and interactabilities
    /// accordingly.
    /// </summary>
    /// <param name="frame">the <c>SubFrame</c> to activate.</param>
    public void SetFrameActive(AssessmentSettingsFrame frame)
    {
        // The old frame is looked up before currentFrame is overwritten. If currentFrame is MAX,
        // oldFrame is null and the hide steps below are skipped.
        var newFrame = GetSubFrame(frame);
        var oldFrame = GetSubFrame(currentFrame);
        currentFrame = frame;

        // the frame is already active: only refresh its focus
        if (oldFrame == newFrame)
        {
            newFrame.FocusLost();
            newFrame.FocusAcquired();
            return;
        }
        // normal behavior
        else
        {
            // The new frame is activated before the old one gets FocusLost, and the old GameObject
            // is deactivated only after the new frame is visible.
            newFrame.gameObject.SetActive(true);
            if (oldFrame != null)
            {
                oldFrame.FocusLost();
                oldFrame.SetVisibility(false);
            }
            newFrame.FocusAcquired();
            newFrame.SetVisibility(true);
            if (oldFrame != null)
            {
                oldFrame.gameObject.SetActive(false);
            }
        }

        // Every tab is restyled after each switch: the chosen one becomes Selected and the rest
        // become Enabled.
        UpdateButtonState(generalSettingsButton, AssessmentSettingsFrame.General);
        UpdateButtonState(stimulusSettingsButton, AssessmentSettingsFrame.Stimulus);
        UpdateButtonState(transformsSettingsButton, AssessmentSettingsFrame.Transforms);
        UpdateButtonState(algorithmSettingsButton, AssessmentSettingsFrame.Algorithm);
    }

    void ClearWidgetArea(Transform container)
    {
        foreach (Transform widget in container)
        {
            Destroy(widget.gameObject);
        }
    }

    /// <summary>
    /// Visualize the contents of the assessment from serialized data and place the displays into their
    /// respective containers.
    /// </summary>
    public override void FocusAcquired()
    {
        bool isGeneral(AssessmentSettingsFrame frame) => frame == AssessmentSettingsFrame.General;

        ClearWidgetArea(generalSettingsPanel.WidgetArea);
        ClearWidgetArea(stimulusSettingsPanel.WidgetArea);
        ClearWidgetArea(transformsSettingsPanel.WidgetArea);
        ClearWidgetArea(algorithmSettingsPanel.WidgetArea);

        // The loop shows General and hides every other sub-panel, so the editor always opens on
        // the general tab.
        for (AssessmentSettingsFrame frame = AssessmentSettingsFrame.General; 
            frame < AssessmentSettingsFrame.MAX; 
            frame++)
        {
            // only do this display call for the first frame in the enum
            if (isGeneral(frame))
            {
                // After FocusLost, currentFrame is MAX, so this call takes the full activation
                // path.
                SetFrameActive(frame);
                // in this case view needed to be populated initially
                if (assessment != null)
                {
                    ClearWidgetArea(generalSettingsPanel.WidgetArea);
                    // General is already current here, so this second call takes the same-frame
                    // path: it only refreshes focus before the general widgets are redrawn.
                    SetFrameActive(AssessmentSettingsFrame.General);
                    stimulusView.VisualizeTask(assessment, generalSettingsPanel.WidgetArea);
                }
            }
            else
            {
                var subFrame = GetSubFrame(frame);
                subFrame.SetVisibility(false);
                subFrame.gameObject.SetActive(false);
            }            
        }

        // Export only makes sense for a local assessment, so the button is shown only when a local
        // stage was loaded.
        exportButton.gameObject.SetActive(localAssessmentInfo != null);
    }

    public override void FocusLost()
    {
        // cleanups: delete any stimulus view entries in the UI
        ClearWidgetArea(generalSettingsPanel.WidgetArea);
        ClearWidgetArea(stimulusSettingsPanel.WidgetArea);
        ClearWidgetArea(transformsSettingsPanel.WidgetArea);
        ClearWidgetArea(algorithmSettingsPanel.WidgetArea);

        // Resetting to MAX before hiding the panels means a later SetFrameActive treats every tab
        // as newly opened.
        currentFrame = AssessmentSettingsFrame.MAX;
        for (AssessmentSettingsFrame frame = AssessmentSettingsFrame.General; 
            frame < AssessmentSettingsFrame.MAX; 
            frame++)
        {
            var subFrame = GetSubFrame(frame);
            subFrame.SetVisibility(false);
            subFrame.gameObject.SetActive(false);
        }
    }

    void UpdateButtonState(Button button, AssessmentSettingsFrame panel)
    {
        var buttonState = GetButtonState(panel);
        switch (buttonState)
        {
            // Selected and Disabled look different only through the colours set below; both stay
            // visible but cannot be clicked.
            case Tabs.TabButtonState.Enabled:
                button.gameObject.SetActive(true);
                button.interactable = true;
                break;
            case Tabs.TabButtonState.Selected:
            case Tabs.TabButtonState.Disabled:
                button.gameObject.SetActive(true);
                button.interactable = false;
                break;
            case Tabs.TabButtonState.Hidden:
                button.gameObject.SetActive(false);
                break;
            default:
                Debug.LogError($"Unexpected TabButtonState: {buttonState}");
                break;
        }

        button.GetComponent<Image>().color = Tabs.GetButtonColor(buttonState);
        button.GetComponentInChildren<Text>().color = Tabs.GetButtonTextColor(buttonState);
    }

    /// <summary>
    /// Only Selected or Enabled can come back from here, so Disabled and Hidden never occur. For
    /// example, with Stimulus current, Stimulus yields Selected and the other three yield Enabled.
    /// MAX is above Algorithm, so it logs an error and falls back to Enabled.
    /// </summary>
    Tabs.TabButtonState GetButtonState(AssessmentSettingsFrame button)
    {
        if (button == currentFrame)
            return Tabs.TabButtonState.Selected;
        if ((int)button <= (int)AssessmentSettingsFrame.Algorithm)
            return Tabs.TabButtonState.Enabled;
        Debug.LogError($"Unexpected AssessmentSettingsFrame: {button}");
        return Tabs.TabButtonState.Enabled;
    }

    /// <summary>
    /// Send assessment information to be rendered in the UI.
    /// </summary>
    /// <param name="assessmentInfo">The assessment to render.</param>
    public void LoadAssessmentInfo(AssessmentInfo assessmentInfo)
    {
        localAssessmentInfo = null;
        // Edits go to a clone, so the caller's object stays unchanged until a save. Clearing
        // localAssessmentInfo marks this as a shared assessment for the save, export and
        // unsaved-change logic.
        this.assessment = assessmentInfo.Clone();
        stimulusView.VisualizeTask(this.assessment, generalSettingsPanel.WidgetArea);
    }

    public void LoadLocalAssessmentInfo(LocalAssessmentStageInfo localAssessmentInfo)
    {
        this.localAssessmentInfo = localAssessmentInfo;
        // The local stage is kept as the reference that HasUnsavedChanges compares against and
        // that SaveAssessmentPressed writes back into.
        this.assessment = localAssessmentInfo.AssessmentInfo.Clone();
        stimulusView.VisualizeTask(this.assessment, generalSettingsPanel.WidgetArea);
    }

    void StimuliButtonPressed()
    {
        SetFrameActive(AssessmentSettingsFrame.Stimulus);
        // The callback clears the stimulus area and draws the stimulus at the chosen index.
        // PrepareDisplay calls it with index 0 right away when the collection has any stimuli.
        stimulusSettingsPanel.PrepareDisplay(assessment.StimulusCollection, index =>
        {
            ClearWidgetArea(stimulusSettingsPanel.WidgetArea);
            stimulusView.VisualizeStimulus(assessment.StimulusCollection, index, stimulusSettingsPanel.WidgetArea);
        });
    }

    #endregion

    #region Panel Navigation Buttons

    public void DonePressed()
    {
        // With nothing to save, leaving goes straight back to the previous window without a
        // prompt.
        if (!HasUnsavedChanges())
        {
            menuManager.PopWindowState();
            return;
        }
        
        ModalDialog.ShowSimpleModal(ModalDialog.Mode.YES_NO_CANCEL, "Unsaved Changes",
            "This assessment appears to have unsaved changes.  Would you like to " +
            "save before leaving the editor?",
            response => { 
                // YES saves and keeps the editor open, and NO leaves without saving. Any other
                // response reaches the default branch and throws ArgumentException.
                switch (response){
                    case ModalDialog.Response.YES:
                        SaveAssessmentPressed();
                        return;
                    case ModalDialog.Response.NO:
                        menuManager.PopWindowState();
                        return;
                    default:
                        throw new ArgumentException($"Unexpected response: {response}");
                }
            },
            null, 
            true);
    }

    private bool HasUnsavedChanges()
    {
        // local assessment
        if (localAssessmentInfo != null)
        {
            // The original and the working copy are compared as serialized strings. Any difference
            // in that text, even in a field the user never touched, counts as an unsaved change.
            string referenceAssmtJSON = localAssessmentInfo.AssessmentInfo.Serialize().ToString(false);
            string currentAssmtJSON = assessment.Serialize().ToString(false);
            return referenceAssmtJSON != currentAssmtJSON;
        }
        else
        {
            return AssessmentSerialization.HasUnsavedChanges(assessment);
        }
    }

    public void SaveAssessmentPressed()
    {
        // local assessment
        if (localAssessmentInfo != null)
        {
            // The edit is copied into the stage's existing AssessmentInfo object rather than by
            // swapping the reference. Afterwards both serialize alike, so HasUnsavedChanges
            // returns false.
            localAssessmentInfo.AssessmentInfo.Deserialize(assessment.Serialize());
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.INFORM, 
                "Assessment Updated", 
                "Your local assessment has been successfully updated.");
        }
        else
        {
            // The first attempt passes false. When the result asks to overwrite, the confirmation
            // dialog calls ModalDialogListener, which retries with true.
            SaveDataResult result = AssessmentSerialization.AddSharedAssessment(assessment, false);
            switch (result)
            {
                case SaveDataResult.SavedNew:
                case SaveDataResult.Overwritten:
                    ModalDialog.ShowSimpleModal(ModalDialog.Mode.INFORM, "Assessment Saved",
                        "Your assessment has been successfully saved.");
                    break;
                case SaveDataResult.OverwriteLocked:
                    ModalDialog.ShowCustomSimpleModal("Overwrite Standard Assessment?",
                        "Are you sure you want to overwrite the Standard Assessment named \"" +
                        $"{assessment.Name}\"? This may change the behavior of some of the downloaded standard batteries.",
                        "Overwrite", "Cancel", null, ModalDialogListener);
                    break;
                case SaveDataResult.OverwriteQuery:
                    ModalDialog.ShowCustomSimpleModal("Overwrite Assessment?",
                        $"Are you sure you want to overwrite the Assessment named \"{assessment.Name}\"?",
                        "Overwrite", "Cancel", null, ModalDialogListener);
                    break;
                default:
                    Debug.LogError($"Unexpected SaveDataResult: {result}");
                    break;
            }
        }
    }

    /// <summary>
    /// Copies the edited local assessment into the shared store, using the same overwrite handling
    /// as a shared save. The guard covers calls made while no local stage is loaded.
    /// </summary>
    public void ExportAssessmentPressed()
    {
        if (localAssessmentInfo == null)
        {
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.INFORM, "Assessment Export Error",
                "Assessment was already a shared Assessment.");
            return;
        }

        SaveDataResult result = AssessmentSerialization.AddSharedAssessment(assessment, false);
        switch (result)
        {
            case SaveDataResult.SavedNew:
            case SaveDataResult.Overwritten:
                ModalDialog.ShowSimpleModal(ModalDialog.Mode.INFORM, "Assessment Saved",
                    "Your assessment has been successfully saved.");
                break;
            case SaveDataResult.OverwriteLocked:
                ModalDialog.ShowCustomSimpleModal("Overwrite Standard Assessment?",
                    "Are you sure you want to overwrite the Assessment named \"" +
                    $"{assessment.Name}\"? This may change the behavior of some of the downloaded standard batteries.",
                    "Overwrite", "Cancel", null, ModalDialogListener);
                break;
            case SaveDataResult.OverwriteQuery:
                ModalDialog.ShowCustomSimpleModal("Overwrite Assessment?",
                    $"Are you sure you want to overwrite the Assessment named \"{assessment.Name}\"?",
                    "Overwrite", "Cancel", null, ModalDialogListener);
                break;
            default:
                Debug.LogError($"Unexpected SaveDataResult: {result}");
                break;
        }
    }

    void RunAssessmentPressed()
    {
        BatteryManager.RunTestAssessment(assessment, menuManager);
    }

    void VisualizeAssessmentPressed()
    {
        BatteryManager.VisualizeAssessment(assessment, menuManager);
    }

    #endregion

    #region non-event members

    /// <summary>
    /// On YES the save is retried with overwrite allowed, and Overwritten is the only result
    /// reported as success. On NO, or on an unrecognized response, result stays None and nothing
    /// more is shown.
    /// </summary>
    private void ModalDialogListener(ModalDialog.Response response)
    {
        SaveDataResult result = SaveDataResult.None;
        switch (response)
        {
            case ModalDialog.Response.YES:
                result = AssessmentSerialization.AddSharedAssessment(assessment, true);
                break;
            case ModalDialog.Response.NO:
                break;
            default:
                Debug.LogError($"Unrecognized ModalDialog.Response: {response}");
                break;
        }

        switch (result)
        {
            case SaveDataResult.Overwritten:
                ModalDialog.ShowSimpleModal(ModalDialog.Mode.INFORM, "Assessment Saved",
                    "Your assessment has been successfully overwritten.");
                break;
            case SaveDataResult.None:
                break;
            default:
                Debug.LogError($"Unexpected SaveDataResult: {result}");
                break;
        }
    }

    /// <summary>
    /// Simple getter method to retrieve a <c>AssessmentSettingsUI</c> <c>SubFrame</c> by enum.
    /// </summary>
    /// <param name="frame">The <c>SettingsFrame</c> to retrieve.</param>
    /// <returns>The corresponding <c>SubFrame</c>, or <c>null</c> if it cannot be found.</returns>
    private ISubFrame GetSubFrame(AssessmentSettingsFrame frame)
    {
        // Returning null for MAX is relied on by SetFrameActive, which treats a null old frame as
        // having nothing to hide.
        switch (frame)
        {
            case AssessmentSettingsFrame.General:
                return generalSettingsPanel;
            case AssessmentSettingsFrame.Stimulus:
                return stimulusSettingsPanel;
            case AssessmentSettingsFrame.Transforms:
                return transformsSettingsPanel;
            case AssessmentSettingsFrame.Algorithm:
                return algorithmSettingsPanel;
            case AssessmentSettingsFrame.MAX:
                return null;
            default:
                Debug.LogError($"Unexpected AssessmentSettingsFrame: {frame}");
                return null;
        }
    }

    #endregion

    #endregion
}
