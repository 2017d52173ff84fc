/*
 * Drives a battery editor screen. It keeps an ordered list of stage entries with at most one
 * selected, and keeps the action buttons and the info panel in step with that selection. Stages
 * come in by loading a stored battery as a deep clone, by turning add-panel requests into concrete
 * stage types, or by duplication, and each of these goes through AddUIInfo, which inserts below
 * the current selection. Save, run and cancel build a BatteryInfo from the list in its current
 * order. When editing or visualizing hands control to another window, the selection is stashed and
 * FocusAcquired restores it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALNOFEN.UI.Panels;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.Parameters;
using UnityEngine;
using UnityEngine.UI;
using Stimuli;
using Stimuli.Pod;
using Serialization;
using Stimuli.PL;

public class BatteryCustomizationUI : ModePanel
{
    [Header("Engine References")]
    [SerializeField] private InfoPanelControl infoPanelControl;
    /// <summary>
    /// Opens the add-stage panel and also loads stages that use the standard editor.
    /// </summary>
    [SerializeField] private AddBatteryStagePanelControl addSpecialPanelControl;

    [Header("Battery Fields and Panels")]
    [SerializeField] private InputField batteryNameInputField;
    [SerializeField] private InputField batteryDescriptionInputField;

    [Header("Battery Stage Fields and Panels")]
    [SerializeField] private GameObject batteryStageScrollArea;
 
    [Header("Battery Stage Button")]
    [SerializeField] private Button moveUpButton;
    [SerializeField] private Button removeButton;
    [SerializeField] private Button moveDownButton;
    [SerializeField] private Button addSpecialButton;
    [SerializeField] private Button testStageButton;
    [SerializeField] private Button editStageButton;
    [SerializeField] private Button visualizeStageButton;
    [SerializeField] private Button duplicateButton;

    [Header("Customize Battery Buttons")]
    [SerializeField] private Button saveButton;
    [SerializeField] private Button runButton;
    [SerializeField] private Button cancelButton;

    /// <summary>
    /// taskTextButton is the prefab passed to each entry's AddToUI when its button is created.
    /// </summary>
    [Header("Prefabs")]
    [SerializeField] private GameObject taskTextButton;

    /// <summary>
    /// Set only by Initialize. RunBattery, the test, edit and visualize handlers, and cancel all
    /// pass it on or call it, so Initialize must run first.
    /// </summary>
    private MenuManager menuManager;

    /// <summary>
    /// Null means nothing is selected. When it is set, it is expected to be an entry of
    /// batteryStageInfoList, because UpdateSelection and AddUIInfo look it up there by IndexOf.
    /// </summary>
    private BatteryStageUIInfo selectedStageInfo;
    /// <summary>
    /// Set just before another window takes over for editing or visualizing, and read once and
    /// cleared by FocusAcquired.
    /// </summary>
    private BatteryStageUIInfo stashedSelectedStageInfo;
    /// <summary>
    /// List order is both the run order and the order of the button positions set through
    /// SetButtonPosition.
    /// </summary>
    private readonly List<BatteryStageUIInfo> batteryStageInfoList = new List<BatteryStageUIInfo>();
    /// <summary>
    /// Static, so every instance shares it and the last call to AddBatteryStage decides which list
    /// the add panel reads.
    /// </summary>
    public static Func<IEnumerable<BatteryStageInfo>> GetCurrentStageList;
    /// <summary>
    /// Holds the battery built by RunBattery, or the battery waiting for an overwrite answer in
    /// SaveBattery until OverwriteQueryListener handles it.
    /// </summary>
    private BatteryInfo tempBatteryInfo;

    private void Awake()
    {
        saveButton.onClick.AddListener(SaveBattery);
        runButton.onClick.AddListener(RunBattery);
        cancelButton.onClick.AddListener(CancelButtonClicked);

        testStageButton.onClick.AddListener(TestButtonClicked);
        editStageButton.onClick.AddListener(EditButtonClicked);
        visualizeStageButton.onClick.AddListener(VisualizeButtonClicked);
        removeButton.onClick.AddListener(RemoveSelectedAssessment);
        addSpecialButton.onClick.AddListener(AddBatteryStage);
        // Both move buttons share MoveSelectedStage, and the flag gives the direction: true means
        // toward index 0.
        moveUpButton.onClick.AddListener(() => MoveSelectedStage(true));
        moveDownButton.onClick.AddListener(() => MoveSelectedStage(false));
        duplicateButton.onClick.AddListener(DuplicateSelectedAssessment);
    }

    public void Initialize(MenuManager menuManager)
    {
        this.menuManager = menuManager;
    }

    /// <summary>
    /// Always starts from no selection. It then reselects the stashed entry only if that entry is
    /// still in the list, since the list may have changed while another window had focus.
    /// </summary>
    public override void FocusAcquired()
    {
        DeselectCurrent();

        selectedStageInfo = null;

        if (stashedSelectedStageInfo != null)
        {
            if (batteryStageInfoList.Contains(stashedSelectedStageInfo))
            {
                selectedStageInfo = stashedSelectedStageInfo;
                // The button is switched on directly rather than through BatteryButtonPressed,
                // which would toggle it and could clear it again.
                selectedStageInfo.SetButtonState(true);
            }

            stashedSelectedStageInfo = null;
            // Runs whether or not the stash was still valid, so a returning editor's changes show
            // in the name and panel, or the panel clears.
            RefreshStageInfo();
        }

        UpdateSelection();
    }

    /// <summary>
    /// Nothing needs saving on focus loss; stashing happens in the edit and visualize handlers
    /// before they hand off.
    /// </summary>
    public override void FocusLost()
    {

    }


    /// <summary>
    /// Occurs when an assessment button is pressed.
    /// </summary>
    public void BatteryButtonPressed(BatteryStageUIInfo newSelectedStage)
    {
        // A null argument clears any current selection instead of selecting something.
        if (newSelectedStage == null)
        {
            Debug.LogWarning("Likely unintentional use of null argument for BatteryButtonPressed");
            if (selectedStageInfo != null)
            {
                selectedStageInfo.SetButtonState(false);
                selectedStageInfo = null;
            }
            return;
        }

        // Works as a toggle. With A selected, pressing B switches A off and B on, and pressing B
        // again leaves nothing selected.
        if (selectedStageInfo == null) //If we didn't have a current selection
        {
            selectedStageInfo = newSelectedStage; //Select the new one
            selectedStageInfo.SetButtonState(true);
        }
        else //If we already had a selection, deselect it.
        {
            selectedStageInfo.SetButtonState(false);
            if (selectedStageInfo == newSelectedStage) //If we just deselected our selection, we're done.
                selectedStageInfo = null;
            else //If we deselected a different one, select the right one
            {
                selectedStageInfo = newSelectedStage;
                selectedStageInfo.SetButtonState(true);
            }
        }

        UpdateSelection();
    }

    /// <summary>
    /// Replaces every entry. The copy made by ToArray is needed because RemoveBatteryStage changes
    /// the list while it is being enumerated.
    /// </summary>
    public void FillBatteryStages(List<BatteryStageInfo> newBatteryStageInfoList)
    {
        foreach (BatteryStageUIInfo info in batteryStageInfoList.ToArray())
        {
            RemoveBatteryStage(info);
        }

        // A null list leaves the editor empty; FillSelectedBattery relies on this to clear the
        // editor.
        if (newBatteryStageInfoList != null)
        {
            // Removing the selected entry above nulls the selection, so AddUIInfo appends each new
            // stage in source order.
            foreach (BatteryStageInfo info in newBatteryStageInfoList)
            {
                AddUIInfo(new BatteryStageUIInfo(info));
            }
        }

        // Renumbers every button so its position matches its index after the rebuild.
        for (int i = 0; i < batteryStageInfoList.Count; i++)
        {
            batteryStageInfoList[i].SetButtonPosition(i);
        }
    }

    /// <summary>
    /// Adds a batteryStageUIInfo to the list.  Is smart about whether it should be added to the end or added right below the currently selected assessment.
    /// </summary>
    public void AddUIInfo(BatteryStageUIInfo newUIInfo)
    {
        if (selectedStageInfo != null)
        {
            // Example: with five entries and index 2 selected, the new entry goes to index 3 and
            // the old entries at 3 and 4 move to 4 and 5.
            int selectedIndex = batteryStageInfoList.IndexOf(selectedStageInfo);
            batteryStageInfoList.Insert(selectedIndex + 1, newUIInfo);
            newUIInfo.AddToUI(batteryStageScrollArea, this, taskTextButton);
            // Only the insert path renumbers every button, because the insert shifts every entry
            // after it.
            for (int i = 0; i < batteryStageInfoList.Count; i++)
            {
                batteryStageInfoList[i].SetButtonPosition(i);
            }
        }
        else
        {
            batteryStageInfoList.Add(newUIInfo);
            newUIInfo.AddToUI(batteryStageScrollArea, this, taskTextButton);
        }
    }

    public void RefreshStageInfo()
    {
        if (selectedStageInfo != null)
        {
            // Also re-reads the entry's name, which an external editor may have changed.
            selectedStageInfo.SetProperScrollPosition();
            selectedStageInfo.RefreshName();
            infoPanelControl.ShowBatteryStage(selectedStageInfo.StageInfo);
        }
        else
        {
            infoPanelControl.ClearPanel();
        }
    }

    /// <summary>
    /// Turns add-panel request types into concrete stage types; any other type is added as it is.
    /// Returns false only when creation fails and a dialog has already been shown. On success the
    /// new entry is inserted below the selection and becomes the selection.
    /// </summary>
    public bool SubmitNewBatteryStage(BatteryStageInfo newStageInfo)
    {
        if (newStageInfo is CloneBatteryStageInfo cloneStageInfo)
        {
            newStageInfo = cloneStageInfo.GetBatteryStageInfo();
        }
        else if (newStageInfo is AddSharedAssessmentStageInfo sharedAssessmentStageInfo)
        {
            // CopyAsLocal embeds a clone of the shared assessment; otherwise the stage refers to
            // the shared assessment by name only.
            if (sharedAssessmentStageInfo.CopyAsLocal)
            {
                newStageInfo = new LocalAssessmentStageInfo(sharedAssessmentStageInfo.GetAssessment().Clone());
            }
            else
            {
                newStageInfo = new SharedAssessmentStageInfo(sharedAssessmentStageInfo.AssessmentName);
            }
        }
        else if (newStageInfo is NewAssessmentStageInfo newAssessmentStageInfo)
        {
            // We need to add to ensure that shared assessment properties builder is initialized
            AssessmentInfo assessmentProperties = new AssessmentInfo() { Name = newAssessmentStageInfo.AssessmentName };
            assessmentProperties.BuildPartialPropertyGroup();

            if (newAssessmentStageInfo.AddAsLocal)
            {
                newStageInfo = new LocalAssessmentStageInfo(newAssessmentStageInfo.AssessmentName);

            }
            else
            {
                // Passing false means an existing shared assessment is never overwritten, and the
                // result decides the outcome.
                SaveDataResult result = AssessmentSerialization.AddSharedAssessment(assessmentProperties, false);
                switch (result)
                {
                    case SaveDataResult.SavedNew:
                        newStageInfo = new SharedAssessmentStageInfo(newAssessmentStageInfo.AssessmentName);
                        break;
                    // Whether the existing shared assessment is locked or could be queried,
                    // creation is aborted, and no overwrite is offered here.
                    case SaveDataResult.OverwriteLocked:
                        ModalDialog.ShowSimpleModal(ModalDialog.Mode.Notification,
                            "Assessment Creation Failed", $"Standard Shared Assessment already exists with name {newAssessmentStageInfo.AssessmentName}.");
                        return false;
                    case SaveDataResult.OverwriteQuery:
                        ModalDialog.ShowSimpleModal(ModalDialog.Mode.Notification,
                            "Assessment Creation Failed", $"Shared assessment already exists with name {newAssessmentStageInfo.AssessmentName}.");
                        return false;
                    default:
                        ModalDialog.ShowSimpleModal(ModalDialog.Mode.Notification,
                            "Assessment Creation Failed", $"Unable to save with name {newAssessmentStageInfo.AssessmentName}.  Result: {result}.");
                        Debug.LogError($"Unable to save with name {newAssessmentStageInfo.AssessmentName}.  Result: {result}");
                        return false;
                }
            }
        }
        else if (newStageInfo is NewPLAssessmentStageInfo plAssessmentStageInfo)
        {
            newStageInfo = new LocalPLAssessmentStageInfo(plAssessmentStageInfo.AssessmentName);
        }
        else if (newStageInfo is CreateNewPodStageInfo newPodStageInfo)
        {
            string podStageLabel = newPodStageInfo.StageName;
            // A blank or whitespace-only name falls back to the stage type's display name.
            if (string.IsNullOrWhiteSpace(podStageLabel))
            {
                podStageLabel = newPodStageInfo.PodStage.ToDisplayName();
            }
            switch (newPodStageInfo.PodStage)
            {
                case PodStage.Initialize:
                    newStageInfo = new PodInitializationStageInfo();
                    break;
                case PodStage.YesNo:
                    newStageInfo = new PodYesNoStageInfo();
                    break;
                case PodStage.OpenInterval:
                    newStageInfo = new PodOpenIntervalStageInfo();
                    break;
                case PodStage.CustomSelection:
                    newStageInfo = new PodCustomSelectionStageInfo();
                    break;
                default:
                    ModalDialog.ShowSimpleModal(ModalDialog.Mode.Notification,
                            "Pod Stage Creation Failed", $"Unknown Pod stage: {newPodStageInfo.PodStage}.");
                    Debug.LogError($"Unknown Pod stage: {newPodStageInfo.PodStage}");
                    return false;
            }
            // Properties are initialized before the property group is built from them, and the
            // label is applied only after both steps.
            newStageInfo.InitializeProperties();
            newStageInfo.BuildPartialPropertyGroup();
            // Only Pod stage types that derive from GeneralBatteryStageInfo receive the label.
            if (newStageInfo is GeneralBatteryStageInfo podStageInfo)
            {
                podStageInfo.StageLabel = podStageLabel;
            }
        }
        var newUIInfo = new BatteryStageUIInfo(newStageInfo);
        AddUIInfo(newUIInfo);
        // ExternalHighlightStage selects the entry without toggling it, and it forces a canvas
        // update first so that the new button's layout is known before scrolling.
        ExternalHighlightStage(newUIInfo);
        return true;
    }

    private void RemoveBatteryStage(BatteryStageUIInfo info)
    {
        // The guard logs the problem and returns, so a stale entry is never destroyed twice.
        if (!batteryStageInfoList.Contains(info))
        {
            Debug.LogError("Tried to remove assessment that wasn't present: " + info.StageInfo.DisplayText);
            return;
        }

        // The selection is cleared before the entry goes away, so UpdateSelection never looks up
        // an entry that is being removed.
        if (info == selectedStageInfo)
        {
            selectedStageInfo = null;
            UpdateSelection();
        }

        info.DestroyButton();
        batteryStageInfoList.Remove(info);
    }

    /// <summary>
    /// This is so we can pass a function to the possible priors panel for determining dependencies.
    /// </summary>
    /// <returns>Current stages.</returns>
    private IEnumerable<BatteryStageInfo> GetCurrentStages()
    {
        // The Select is lazy, so whoever reads it sees the list as it stands when they enumerate,
        // not as it was when the delegate was set.
        return batteryStageInfoList.Select(x => x.StageInfo);
    }

    private void AddBatteryStage()
    {
        // Published before the panel opens, so the panel can inspect the existing stages while it
        // is open.
        GetCurrentStageList = GetCurrentStages;
        addSpecialPanelControl.OpenAddSpecialPanel();
    }

    public void RemoveSelectedAssessment()
    {
        // Unlike RemoveBatteryStage, this skips the membership check and uses the field directly.
        if (selectedStageInfo != null)
        {
            selectedStageInfo.DestroyButton();
            batteryStageInfoList.Remove(selectedStageInfo);
            selectedStageInfo = null;
            UpdateSelection();
        }
    }

    /// <summary>
    /// Moves the selected assessment either up or down in the list.
    /// </summary>
    /// <param name="up">If set to <c>true</c> we're moving it up.  If <c>false</c> we're moving it down.</param>
    private void MoveSelectedStage(bool up)
    {
        if (selectedStageInfo == null)
            return;

        int index = batteryStageInfoList.IndexOf(selectedStageInfo);
        // Moving up from index 0, or down from the last index, does nothing.
        if (index == (up ? 0 : batteryStageInfoList.Count - 1))
            return;

        // Example: moving up from index 3 gives otherIndex 2, and the two list slots swap.
        int otherIndex = index + (up ? -1 : 1);

        selectedStageInfo.AdjustButtonPosition(up ? -1 : 1);
        batteryStageInfoList[index] = batteryStageInfoList[otherIndex];
        batteryStageInfoList[otherIndex] = selectedStageInfo;

        // Forces a layout pass so that UpdateSelection scrolls using the moved button's new
        // position.
        Canvas.ForceUpdateCanvases();
        UpdateSelection();
    }

    /// <summary>
    /// Duplicates the selected assessment in the list.
    /// </summary>
    public void DuplicateSelectedAssessment()
    {
        if (selectedStageInfo != null)
        {
            // The copy is inserted directly below the original and then becomes the selection.
            var newUIInfo = new BatteryStageUIInfo(BatteryInfo.CreateStageClone(selectedStageInfo.StageInfo));
            AddUIInfo(newUIInfo);
            ExternalHighlightStage(newUIInfo);
            UpdateSelection();
        }
    }

    /// <summary>
    /// Runs the battery by calling over to the BatteryManager.
    /// </summary>
    public void RunBattery()
    {
        string batteryName = batteryNameInputField.text.Trim();

        // A blank name is replaced with a fixed placeholder so that a run never needs a saved
        // name. Unlike SerializeCurrentBattery, the description is not trimmed.
        if (batteryName == "")
            batteryName = "tempTest";
        
        tempBatteryInfo = new BatteryInfo(
            batteryName,
            batteryDescriptionInputField.text,
            batteryStageInfoList.Select(x=>x.StageInfo));

        BatteryManager.RunBattery(tempBatteryInfo, menuManager);
    }

    /// <summary>
    /// Updates the UI to show which battery Stage is selected.
    /// </summary>
    public void UpdateSelection()
    {
        bool hasSelection = selectedStageInfo != null;
        removeButton.interactable = hasSelection;

        // Example: with three entries and index 0 selected, Up is disabled and Down is enabled;
        // with a single entry both are disabled.
        int selectedIndex = hasSelection ? batteryStageInfoList.IndexOf(selectedStageInfo) : -1;
        moveUpButton.interactable = hasSelection && selectedIndex != 0;
        moveDownButton.interactable = hasSelection && selectedIndex != batteryStageInfoList.Count - 1;


        if (selectedStageInfo != null)
        {
            selectedStageInfo.SetProperScrollPosition();
            infoPanelControl.ShowBatteryStage(selectedStageInfo.StageInfo);
        }
        else
        {
            infoPanelControl.ClearPanel();
        }

        // Test and Visualize depend on flags of the stage itself. The null-conditional chain turns
        // them off when nothing is selected.
        testStageButton.interactable = selectedStageInfo?.StageInfo?.IsTestable ?? false;
        visualizeStageButton.interactable = selectedStageInfo?.StageInfo?.IsVisualizable ?? false;
        editStageButton.interactable = hasSelection;
        duplicateButton.interactable = hasSelection;
    }

    public void DeselectCurrent()
    {
        // When nothing is selected this does nothing at all, and UpdateSelection is not called
        // either.
        if (selectedStageInfo != null)
        {
            selectedStageInfo.SetButtonState(false);
            selectedStageInfo = null;
            UpdateSelection();
        }
    }

    /// <summary>
    /// Selects an entry from code, for example after adding or duplicating one. A null argument
    /// deselects, an entry not in the list is logged and deselects, and an entry that is already
    /// selected stays selected.
    /// </summary>
    public void ExternalHighlightStage(BatteryStageUIInfo info)
    {
        if (info == null)
        {
            DeselectCurrent();
            return;
        }

        if (batteryStageInfoList.Contains(info))
        {
            Canvas.ForceUpdateCanvases();
            // The check is needed because BatteryButtonPressed toggles: calling it on the selected
            // entry would deselect it.
            if (selectedStageInfo != info)
            {
                BatteryButtonPressed(info);
            }
        }
        else
        {
            Debug.LogError($"Tried to highlight non-existing {nameof(BatteryStageUIInfo)}: {info}");
            DeselectCurrent();
        }
    }

    /// <summary>
    /// An empty name, or a name that loads no battery, resets the editor to empty with blank name
    /// and description.
    /// </summary>
    public void FillSelectedBattery(string batteryName)
    {
        if (!string.IsNullOrEmpty(batteryName))
        {
            BatteryInfo battery = BatterySerialization.GetBattery(batteryName);
            if (battery != null)
            {
                // Loads a deep clone of the stages, so edits here do not affect the stored battery
                // until it is saved.
                FillBatteryStages(battery.GetStagesListDeepClone());
                batteryNameInputField.text = battery.Name;
                batteryDescriptionInputField.text = battery.Description;
                return;
            }
        }

        FillBatteryStages(null);
        batteryNameInputField.text = "";
        batteryDescriptionInputField.text = "";
    }

    private void SaveBattery()
    {
        // A whitespace-only name is rejected, and closing the dialog puts focus back on the name
        // field.
        if (string.IsNullOrWhiteSpace(batteryNameInputField.text))
        {
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.Notification,
                "Invalid Name",
                "You must enter a name for the battery before you can save it.",
                (response) =>
                {
                    batteryNameInputField.ActivateInputField();
                    batteryNameInputField.Select();
                });
            return;
        }

        BatteryInfo currentBattery = SerializeCurrentBattery();

        // The first attempt never overwrites. Locked and query results ask the user first, keeping
        // the battery in tempBatteryInfo for OverwriteQueryListener.
        SaveDataResult result = BatterySerialization.AddBattery(currentBattery, false);
        switch (result)
        {
            case SaveDataResult.SavedNew:
                ModalDialog.ShowSimpleModal(ModalDialog.Mode.Notification,
                    "Battery Saved",
                    "Your battery has been successfully saved.");
                break;
            case SaveDataResult.Overwritten:
                ModalDialog.ShowSimpleModal(ModalDialog.Mode.Notification,
                    "Battery Saved",
                    "Your battery has been successfully overwritten.");
                break;
            case SaveDataResult.OverwriteLocked:
                tempBatteryInfo = currentBattery;

                ModalDialog.ShowCustomSimpleModal("Overwrite Standard Battery?",
                    "Are you sure you want to overwrite the Standard Battery named \"" + batteryNameInputField.text.Trim() + "\"? " +
                    "This may change the behavior of some of the downloaded standard batteries.",
                    "Overwrite",
                    "Cancel",
                    null,
                    OverwriteQueryListener);
                break;
            case SaveDataResult.OverwriteQuery:
                tempBatteryInfo = currentBattery;

                ModalDialog.ShowCustomSimpleModal("Overwrite Battery?",
                    "Are you sure you want to overwrite the Battery named \"" + batteryNameInputField.text.Trim() + "\"?",
                    "Overwrite",
                    "Cancel",
                    null,
                    OverwriteQueryListener);
                break;
            default:
                Debug.LogError($"Unexpected {nameof(SaveDataResult)}: {result}");
                break;
        }
    }

    private void OverwriteQueryListener(ModalDialog.Response response)
    {
        switch (response)
        {
            // Retries with overwrite allowed. tempBatteryInfo is cleared only on this path.
            case ModalDialog.Response.ConfirmYes:
                // Overwrite confirmation should be assumed
                ShowOverwriteAttemptResult(BatterySerialization.AddBattery(tempBatteryInfo, true));
                break;
            // Declining returns early and keeps tempBatteryInfo, and the whole name is selected so
            // it can be retyped.
            case ModalDialog.Response.ConfirmNo:
                // Bring around the name input field back around so player can edit as desired
                batteryNameInputField.ActivateInputField();
                batteryNameInputField.Select();
                batteryNameInputField.selectionAnchorPosition = 0;
                batteryNameInputField.selectionFocusPosition = batteryNameInputField.text.Length;
                return;
            default:
                Debug.LogError($"Unrecognized {nameof(ModalDialog.Response)}: {response}");
                return;
        }
        tempBatteryInfo = null;
    }

    /// <summary>
    /// Reports the result of the forced save. Even with overwrite allowed, the result can still be
    /// OverwriteLocked, which gets its own message. None shows nothing.
    /// </summary>
    private void ShowOverwriteAttemptResult(SaveDataResult saveResult)
    {
        switch (saveResult)
        {
            case SaveDataResult.SavedNew:
                ModalDialog.ShowSimpleModal(ModalDialog.Mode.Notification,
                    "Battery Saved",
                    "Your battery has been successfully saved.");
                break;
            case SaveDataResult.Overwritten:
                ModalDialog.ShowSimpleModal(ModalDialog.Mode.Notification,
                    "Battery Saved",
                    "Your battery has been successfully overwritten.");
                break;
            case SaveDataResult.OverwriteLocked:
                ModalDialog.ShowSimpleModal(ModalDialog.Mode.Notification,
                    "Invalid Name",
                    "You cannot overwrite the battery named \""
                        + batteryNameInputField.text.Trim() + "\" because it is a Standard Battery.");
                break;
            case SaveDataResult.None:
                break;
            default:
                Debug.LogError($"Unrecognized {nameof(SaveDataResult)}: {saveResult}");
                break;
        }
    }

    /// <summary>
    /// Trims both the name and the description, and takes the stages in the list's current order.
    /// </summary>
    private BatteryInfo SerializeCurrentBattery()
    {
        // Below creates the actual BatteryInfo object.
        return new BatteryInfo(
            batteryNameInputField.text.Trim(),
            batteryDescriptionInputField.text.Trim(),
            batteryStageInfoList.Select(x => x.StageInfo));
    }

    /// <summary>
    /// Collects every ConfigurationStageInfo stage above the selection, then the selected stage,
    /// and stops there. Example: with [Config A, Stage B, Config C, Stage D] and D selected, it
    /// runs [A, C, D].
    /// </summary>
    private void TestButtonClicked()
    {
        var testList = new List<BatteryStageInfo>();
        foreach (BatteryStageUIInfo stageInfo in batteryStageInfoList)
        {
            if (stageInfo == selectedStageInfo)
            {
                testList.Add(stageInfo.StageInfo);
                break;
            }
            if (stageInfo.StageInfo is ConfigurationStageInfo)
            {
                testList.Add(stageInfo.StageInfo);
            }
        }
        BatteryManager.RunTestBatteryStage(testList, menuManager);
    }

    private void EditButtonClicked()
    {
        // The UsesStandardEditor check comes first, so it wins over the type checks below. That
        // path stays on this screen, which is why it stashes nothing.
        if (selectedStageInfo.StageInfo.UsesStandardEditor)
        {
            addSpecialPanelControl.LoadBatteryStageUIInfo(selectedStageInfo);
        }
        else if (selectedStageInfo.StageInfo is LocalAssessmentStageInfo localAssessmentStageInfo)
        {
            stashedSelectedStageInfo = selectedStageInfo;
            menuManager.PushLocalAssessmentToEditor(localAssessmentStageInfo);
        }
        else if (selectedStageInfo.StageInfo is SharedAssessmentStageInfo sharedAssessmentStageInfo)
        {
            stashedSelectedStageInfo = selectedStageInfo;
            AssessmentInfo sharedAssessment = sharedAssessmentStageInfo.GetAssessment();
            // When the shared assessment cannot be loaded, the editor gets a fresh AssessmentInfo
            // carrying only the name.
            if (sharedAssessment == null)
            {
                menuManager.PushSharedAssessmentToEditor(new AssessmentInfo()
                    {
                        Name = sharedAssessmentStageInfo.AssessmentName
                    });
            }
            else
            {
                menuManager.PushSharedAssessmentToEditor(sharedAssessment);
            }
        }
        else if (selectedStageInfo.StageInfo is LocalPLAssessmentStageInfo PLAssessmentStageInfo)
        {
            stashedSelectedStageInfo = selectedStageInfo;
            menuManager.PushLocalPLAssessmentToEditor(PLAssessmentStageInfo);
        }
        else if (selectedStageInfo.StageInfo is ControlledStageInfo controlledStageInfo)
        {
            stashedSelectedStageInfo = selectedStageInfo;
            menuManager.PushControlledStageInfoToEditor(controlledStageInfo);
        }
        else
        {
            Debug.LogError($"Unexpected BatteryStageType: {selectedStageInfo.StageInfo}");
        }
    }

    private void VisualizeButtonClicked()
    {
        // Only local and shared assessments can be visualized; any other type is logged.
        switch (selectedStageInfo.StageInfo)
        {
            case LocalAssessmentStageInfo localAssessmentStageInfo:
                stashedSelectedStageInfo = selectedStageInfo;
                BatteryManager.VisualizeAssessment(localAssessmentStageInfo.AssessmentInfo, menuManager);
                break;
            case SharedAssessmentStageInfo sharedAssessmentStageInfo:
                // A missing shared assessment shows a notice and stashes nothing, because no
                // window change happens.
                if (sharedAssessmentStageInfo.GetAssessment() == null)
                {
                    ModalDialog.ShowSimpleModal(ModalDialog.Mode.Notification,
                        "Assessment Missing",
                        $"This shared assessment cannot be found.");
                }
                else
                {
                    stashedSelectedStageInfo = selectedStageInfo;
                    BatteryManager.VisualizeAssessment(sharedAssessmentStageInfo.GetAssessment(), menuManager);
                }
                break;

            default:
                Debug.LogError($"Unexpected BatteryStageType: {selectedStageInfo.StageInfo}");
                break;
        }
    }

    private void CancelButtonClicked()
    {
        // This is the SerializeCurrentBattery function because that nicely trims everything.
        if (BatterySerialization.HasUnsavedChanges(SerializeCurrentBattery()))
        {
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.YesNo,
                "Unsaved Changes",
                "This battery appears to have unsaved changes.  Would you like to save before leaving the editor?",
                (response) =>
                {
                    // Yes only starts a save and stays in the editor, and No leaves without
                    // saving. Any other response throws.
                    switch (response)
                    {
                        case ModalDialog.Response.ConfirmYes:
                            SaveBattery();
                            break;
                        case ModalDialog.Response.ConfirmNo:
                            menuManager.PopWindowState();
                            break;
                        default:
                            throw new System.ArgumentException($"Unexpected response: {response}");
                    }
                });
        }
        else
        {
            menuManager.PopWindowState();
        }
    }
}
