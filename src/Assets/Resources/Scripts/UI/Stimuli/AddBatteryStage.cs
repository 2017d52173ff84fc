using System;
using UnityEngine;
using UnityEngine.UI;

using Object = UnityEngine.Object;

using RALNOFEN.Artemis.Stimuli;
using RALNOFEN.Parameters;
using RALNOFEN.UI.Dialogs;
using Stimuli;

/// <summary>
/// <c>MonoBehaviours</c> tied to the UI menu for creating a new custom battery stage.
/// </summary>
public class AddBatteryStagePanelControl : MonoBehaviour
{
    #region UI Configurators

    // Configurator Links
    [Header("Engine References")]
    [SerializeField] BatteryCustomizationUI batteryCustomizationUI;

    // UI Links    
    [SerializeField] PARTStimulusView stimulusView;

    // UI Elements
    [Header("UI Elements")]
    [SerializeField] Button cancelButton;
    [SerializeField] Button submitButton;
    [SerializeField] GameObject addSpecialPanel;
    [SerializeField] GameObject widgetPanel;
    [SerializeField] Dropdown typeDropdown;

    #endregion

    CreateNewBatteryStageInfo newBatteryStageInfo;

    BatteryStageUIInfo editingInfo = null;

    #region functionality

    void Awake()
    {
        cancelButton.onClick.AddListener(CancelButtonPressed);
        submitButton.onClick.AddListener(SubmitButtonPressed);
        // Awake may not have run yet when a caller loads a stage, so LoadBatteryStageUIInfo
        // repeats this check before using newBatteryStageInfo.
        CheckInitialized();
    }


    void CheckInitialized()
    {
        //Don't create a new one if we're editing an existing one.
        if (newBatteryStageInfo == null)
        {
            // Created once and reused for every add or edit; Reset and PopulateFrom refill it
            // instead of replacing it.
            newBatteryStageInfo = new CreateNewBatteryStageInfo();
            newBatteryStageInfo.BuildPartialPropertyGroup();
        }
    }

    /// <summary>
    ///  This function is called to reset and edit the defined stage.
    /// </summary>
    /// <param name="info"></param>
    public void LoadBatteryStageUIInfo(BatteryStageUIInfo info)
    {
        CheckInitialized();
        // A non-null editingInfo puts the panel in edit mode, which SubmitButtonPressed uses to
        // update this entry instead of adding a new one.
        editingInfo = info;
        newBatteryStageInfo.PopulateFrom(info);

        //Setup Panel
        addSpecialPanel.SetActive(true);

        //Draw Widgets.
        stimulusView.VisualizeBatteryStage(newBatteryStageInfo, typeDropdown, true, widgetPanel.transform);
    }


    /// <summary>
    /// This function is called to reset the panels and edit a new stage.
    /// </summary>
    public void OpenAddSpecialPanel()
    {
        // Null means add mode, so submitting creates a new stage.
        editingInfo = null;

        //Setup Panel
        addSpecialPanel.SetActive(true);

        //This class is literally made for this. Reset it.
        newBatteryStageInfo.Reset();

        //Clear and redraw all widgets!
        stimulusView.VisualizeBatteryStage(newBatteryStageInfo, typeDropdown, false, widgetPanel.transform);
    }


    void CancelButtonPressed()
    {
        addSpecialPanel.SetActive(false);
        editingInfo = null;
        ClearWidgetArea();
    }

    /// <summary>
    /// This function is called prior to setting widgets. Recommend calling when a dropdown changes, for example.
    /// </summary>
    void ClearWidgetArea()
    {
        foreach (Transform widget in widgetPanel.transform)
        {
            // Unity defers Destroy to the end of the frame, so removing children while iterating
            // the transform does not skip any.
            Destroy(widget.gameObject);
        }
    }

    /// <summary>
    /// Checks to see if the built value in both action widgets and special buttons match the definitions.
    /// If they match, then send this current battery stage to the battery manager.
    /// </summary>
    void SubmitButtonPressed()
    {
        // Nothing is submitted or closed on invalid values; the panel stays open with its widgets.
        if (CurrentValuesValid())
        {
            if(editingInfo == null)
                batteryCustomizationUI.SubmitNewBatteryStage(newBatteryStageInfo.Stage);
            else
            {
                // Copies the edited values into the existing stage through a serialize/deserialize
                // round trip. The existing object stays in place and stays separate from
                // newBatteryStageInfo, which is reused.
                editingInfo.StageInfo.Deserialize(newBatteryStageInfo.Stage.Serialize());
                editingInfo.RefreshName();
                batteryCustomizationUI.RefreshStageInfo();
            }
            // Close, leave edit mode and drop widgets only after a successful submit.
            addSpecialPanel.SetActive(false);
            editingInfo = null;
            ClearWidgetArea();
        }
        else
        {
            Debug.Log("Tried to submit invalid values.");
            var stage = newBatteryStageInfo.Stage;
            // Script and conditional sub-battery stages fail validation without this modal; every
            // other stage type shows it.
            if(!(stage is ScriptStageInfo || stage is ConditionalSubBatteryStageInfo))
                ModalDialog.ShowSimpleModal(ModalDialog.Mode.INFORM, "Battery Stage Error",
                    "Cannot submit a battery stage with errors.");
        }
    }

    bool CurrentValuesValid()
    {
        return newBatteryStageInfo.Stage.CurrentValuesValid();
    }

    #endregion
}
