/*
 * Provides a two-tab editor (General and Algorithm) for one controlled stage.
 * LoadControlledStageInfo keeps the caller's stage info and builds all widgets on a clone, so
 * edits stay separate until saved. SetFrameActive swaps which sub-frame is shown and recolors the
 * tab buttons based on currentFrame, while FocusAcquired and FocusLost clear both widget areas and
 * reset the frames. Save copies the clone back into the original, Done compares their serialized
 * forms to decide whether to prompt, and Run hands the clone to BatteryManager. Initialize and
 * LoadControlledStageInfo must run before the buttons are used, because those handlers read
 * menuManager and both stage infos.
 */
using UnityEngine.UI;
using UnityEngine;
using RALNOFEN.Extensions;
using Stimuli;
using RALNOFEN.UI.Dialogs;

/// <summary>
/// Confirms game settings through the use of tabs and widgets
/// </summary>
public class ControlledSettingsUI : RALNOFEN.UI.Panels.ModePanel
{
    /// <summary>
    /// Options for this panel
    /// </summary>
    public enum AssessmentSettingsFrame
    {
        General,
        Algorithm,
        /// <summary>
        /// MAX serves two purposes: it is the upper bound for the loops over frames, and it means
        /// "no frame selected" (GetSubFrame returns null for it).
        /// </summary>
        MAX
    }

    /// <summary>
    /// The Controlled Stimulus View
    /// </summary>
    [HeaderAttribute("Engine References")]
    [SerializeField]
    private ControlledStimulusView stimulusView;

    /// <summary>
    /// Panels containing Basic Settings and Game Settings
    /// </summary>
    [HeaderAttribute("Panels")]
    [SerializeField]
    private AsssessmentSettingsPanel generalSettingsPanel;
    [SerializeField]
    private AsssessmentSettingsPanel algorithmSettingsPanel;

    /// <summary>
    /// Assessment Tab Buttons
    /// </summary>
    [HeaderAttribute("Assessment Tab Buttons")]
    [SerializeField]
    private Button generalSettingsButton;
    [SerializeField]
    private Button algorithmSettingsButton;

    /// <summary>
    /// Modify Buttons
    /// </summary>
    [HeaderAttribute("Assessment Modify Buttons")]
    [SerializeField]
    private Button saveButton;
    [SerializeField]
    private Button runButton;
    [SerializeField]
    private Button cancelButton;


    private MenuManager menuManager;

    private ControlledStageInfo tempStageInfo;

    private ControlledStageInfo originalStageInfo;

    private AssessmentSettingsFrame currentFrame;

    void Awake()
    {
        // Starting at MAX makes the first SetFrameActive see a null old frame, so it only
        // activates the target.
        currentFrame = AssessmentSettingsFrame.MAX;

        // Tab Buttons
        generalSettingsButton.interactable = false;
        generalSettingsButton.onClick.AddListener(() => SetFrameActive(AssessmentSettingsFrame.General));
        // Each press destroys the previous algorithm widgets and rebuilds them from tempStageInfo,
        // so the view reflects the current unsaved edits; the frame is activated before the
        // widgets are created in it.
        algorithmSettingsButton.onClick.AddListener(() =>
        {
            ClearWidgetArea(algorithmSettingsPanel.WidgetArea);
            SetFrameActive(AssessmentSettingsFrame.Algorithm);
            stimulusView.VisualizeAlgorithm(tempStageInfo, algorithmSettingsPanel.WidgetArea);
        });

        // Modify Buttons
        saveButton.onClick.AddListener(SaveAssessmentPressed);
        runButton.onClick.AddListener(RunAssessmentPressed);
        cancelButton.onClick.AddListener(DonePressed);

        // Stays null until LoadControlledStageInfo, and the Algorithm tab and Run both read it.
        tempStageInfo = null;
    }

    public void Initialize(MenuManager menuManager)
    {
        this.menuManager = menuManager;
    }
    public void SetFrameActive(AssessmentSettingsFrame frame)
    {
        ISubFrame targetFrame = GetSubFrame(frame);
        ISubFrame oldFrame = GetSubFrame(currentFrame);
        currentFrame = frame;
        // Reselecting the current frame only cycles its focus without toggling visibility, and it
        // returns before the tab colors are refreshed.
        if (oldFrame == targetFrame)
        {
            targetFrame.FocusLost();
            targetFrame.FocusAcquired();
            return;
        }
        else
        {
            // The target is activated before the old frame loses focus, and the old frame is
            // deactivated last, so focus and visibility callbacks run while their objects are
            // still active.
            targetFrame.gameObject.SetActive(true);
            if (oldFrame != null)
            {
                oldFrame.FocusLost();
                oldFrame.SetVisibility(false);
            }
            targetFrame.FocusAcquired();
            targetFrame.SetVisibility(true);
            if (oldFrame != null)
            {
                oldFrame.gameObject.SetActive(false);
            }
        }

        UpdateButtonState(generalSettingsButton, AssessmentSettingsFrame.General);
        UpdateButtonState(algorithmSettingsButton, AssessmentSettingsFrame.Algorithm);
    }

    private void ClearWidgetArea(Transform container)
    {
        foreach (Transform child in container)
        {
            // Unity defers Destroy to the end of the frame, so the children are still present for
            // the rest of this frame.
            Destroy(child.gameObject);
        }
    }
    public override void FocusAcquired()
    {
        ClearWidgetArea(generalSettingsPanel.WidgetArea);
        ClearWidgetArea(algorithmSettingsPanel.WidgetArea);

        // Only General is activated, which makes it the selected tab; every other frame is hidden
        // and deactivated.
        for (AssessmentSettingsFrame frame = AssessmentSettingsFrame.General; frame < AssessmentSettingsFrame.MAX; frame++)
        {
            if (frame == AssessmentSettingsFrame.General)
            {
                SetFrameActive(frame);
            }
            else
            {
                ISubFrame subFrame = GetSubFrame(frame);
                subFrame.SetVisibility(false);
                subFrame.gameObject.SetActive(false);
            }
        }

    }

    public override void FocusLost()
    {
        ClearWidgetArea(generalSettingsPanel.WidgetArea);
        ClearWidgetArea(algorithmSettingsPanel.WidgetArea);
        // Resetting to MAX makes the next SetFrameActive act as a fresh switch rather than a
        // reselection.
        currentFrame = AssessmentSettingsFrame.MAX;
        for (AssessmentSettingsFrame frame = AssessmentSettingsFrame.General; frame < AssessmentSettingsFrame.MAX; frame++)
        {
            ISubFrame subFrame = GetSubFrame(frame);
            subFrame.SetVisibility(false);
            subFrame.gameObject.SetActive(false);
        }
    }

    private void UpdateButtonState(Button button, AssessmentSettingsFrame panel)
    {
        Theme.Tabs.TabButtonState state = GetButtonState(panel);

        switch (state)
        {
            case Theme.Tabs.TabButtonState.Enabled:
                button.gameObject.SetActive(true);
                button.interactable = true;
                break;
            case Theme.Tabs.TabButtonState.Disabled:
                button.gameObject.SetActive(true);
                button.interactable = false;
                break;
            // Selected looks the same as Disabled in terms of interactivity; it differs only in
            // the Theme colors applied below.
            case Theme.Tabs.TabButtonState.Selected:
                button.gameObject.SetActive(true);
                button.interactable = false;
                break;
            case Theme.Tabs.TabButtonState.Hidden:
                button.gameObject.SetActive(false);
                break;
            default:
                Debug.LogError(string.Format("Unexpected TabButtonState: {0}", state));
                break;
        }
        button.GetComponent<Image>().color = Theme.Tabs.GetButtonColor(state);
        button.GetComponentInChildren<Text>().color = Theme.Tabs.GetButtonTextColor(state);
    }

    private Theme.Tabs.TabButtonState GetButtonState(AssessmentSettingsFrame button)
    {
        // Matching currentFrame is checked first, so the open tab reads Selected before the
        // per-tab defaults apply.
        if (button == currentFrame)
        {
            return Theme.Tabs.TabButtonState.Selected;
        }

        switch (button)
        {
            case AssessmentSettingsFrame.General:
                return Theme.Tabs.TabButtonState.Enabled;
            case AssessmentSettingsFrame.Algorithm:
                return Theme.Tabs.TabButtonState.Enabled;
            default:
                Debug.LogError(string.Format("Unexpected AssessmentSettingsPanel: {0}", button));
                return Theme.Tabs.TabButtonState.Enabled;
        }
    }

    // Load Test
    public void LoadControlledStageInfo(ControlledStageInfo stageInfo)
    {
        originalStageInfo = stageInfo;
        // Widgets edit tempStageInfo, and originalStageInfo changes only in SaveAssessmentPressed.
        tempStageInfo = stageInfo.CloneBase();

        stimulusView.VisualizeTask(tempStageInfo, generalSettingsPanel.WidgetArea);
    }

    public void DonePressed()
    {
        if (!HasUnsavedChanges())
        {
            menuManager.PopWindowState();
        }
        else
        {
            // Yes saves but stays in the editor, and No leaves without saving; any other response
            // reaches the throwing default branch.
            ModalDialog.ShowSimpleModal(
            ModalDialog.Mode.ThreeButtonModal,
            "Unsaved Changes",
            "This assessment appears to have unsaved changes.  Would you like to save before leaving the editor?",
            response =>
            {
                switch (response)
                {
                    case ModalDialog.Response.Yes:
                        SaveAssessmentPressed();
                        break;
                    case ModalDialog.Response.No:
                        menuManager.PopWindowState();
                        break;
                    default:
                        throw new System.ArgumentException(string.Format("Unexpected response: {0}", response));
                }
            });
        }
    }

    private bool HasUnsavedChanges()
    {
        // Changes are detected by comparing the serialized strings, so anything that serializes
        // identically counts as saved.
        string original = originalStageInfo.Serialize().ToString(false);
        string update = tempStageInfo.Serialize().ToString(false);

        return (original != update);
    }

    public void SaveAssessmentPressed()
    {
        // The clone's state is round-tripped through serialization into the original object, so
        // the caller's reference is updated rather than replaced.
        originalStageInfo.Deserialize(tempStageInfo.Serialize());
        ModalDialog.ShowSimpleModal(ModalDialog.Mode.Alert, "Assessment Updated", "Your local assessment has been successfully updated.");
    }

    private void RunAssessmentPressed()
    {
        // The run uses the edited clone, so a test reflects unsaved changes without committing
        // them.
        BatteryManager.RunTestControlledAssessment(tempStageInfo, menuManager);
    }

    private ISubFrame GetSubFrame(AssessmentSettingsFrame panel)
    {
        switch (panel)
        {
            case AssessmentSettingsFrame.General:
                return generalSettingsPanel;
            case AssessmentSettingsFrame.Algorithm:
                return algorithmSettingsPanel;
            case AssessmentSettingsFrame.MAX:
                return null;
            default:
                Debug.LogError(string.Format("Unexpected AssessmentSettingsPanel: {0}", panel));
                return null;
        }
    }
}
