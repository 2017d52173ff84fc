/*
 * Starts a battery stage through a task controller. The controller is configured with the
 * serialized view elements, the stage info, the runtime context and a study-mode flag read from
 * GlobalData.IsLocked. After Begin, a quit panel appears only when the session is unlocked. The
 * controller's completion callback and a confirmed quit both end in FinishTask, which advances the
 * battery or aborts it depending on whether a quit happened.
 */
using UnityEngine;
using RALNOFEN.Users;
using static RALNOFEN.Users.PlayerData;
using RALNOFEN.UI.Panels;
using RALNOFEN.Scripting;
using RALNOFEN.Study;
using RALNOFEN.Parameters;
using TMPro;
using EmbeddedConfigs;
using EvvoNex;
using Stimuli;
using EvvoNexNumberLine;

public class NumberLineTaskModePanel : ModePanel
{
    [SerializeField]
    private QuitPanelViewElements quitPanelViewElements;
    /// <summary>
    /// Built lazily on the first presentation and kept for later stages shown on this panel.
    /// </summary>
    private QuitPanel _quitPanel;
    /// <summary>
    /// Once set by OnConfirmedQuit it stays true, and every FinishTask on this instance then
    /// aborts.
    /// </summary>
    private bool _isAborting = false;

    [SerializeField]
    private NumberLineControllerViewElements controllerViewElements;
    private NumberLineController _controller;
    private bool _partHasBegun = false;
    
    /// <summary>
    /// Create the controller, which also sets up (within its own constructor) its associated model,
    /// task, and view.
    /// </summary>
    private NumberLineController CreateController(
            NumberLineTaskStageInfo baseStageInfo,
            GlobalRuntimeContext scriptContext
    ) {
        // The study-mode value is read at construction and fixed for this controller.
        var config = new NumberLineControllerConfig()
        {
            viewElements = controllerViewElements,
            baseStageInfo = baseStageInfo,
            scriptContext = scriptContext,
            studyMode = IsStudyMode()
        };

        return new NumberLineController(config);
    }

    /// <summary>
    /// Called by BatteryManager's RunCurrentStage() method.
    /// </summary>
    public void BeginTask(
            NumberLineTaskStageInfo baseStageInfo,
            GlobalRuntimeContext scriptContext
    ) {
        _controller = CreateController(
                baseStageInfo,
                scriptContext
        );
        // Begin takes ControllerDone as its finish callback. The quit option is presented
        // afterwards.
        _controller.Begin(this.ControllerDone);
        ShowQuitPanel();
    }

    private void ControllerDone()
    {
        FinishTask();
    }

    private void ShowQuitPanel()
    {
        // Quitting is offered only while GlobalData is unlocked.
        bool showQuitButton = CanQuit();
        if (!showQuitButton)
        {
            return;
        }
        
        if (_quitPanel == null)
        {
            _quitPanel = new QuitPanel();
        }
        // Present always receives true here, since locked sessions returned above.
        _quitPanel.Present(showQuitButton, quitPanelViewElements, this.OnConfirmedQuit);
    }

    private void OnConfirmedQuit()
    {
        // Marks the finish as an abort before FinishTask runs.
        _isAborting = true;
        FinishTask();
    }

    private bool IsStudyMode()
    {
        return GlobalData.IsLocked;
    }

    private bool CanQuit()
    {
        if (GlobalData.IsLocked || IsStudyMode())
        {
            //QuitPanel functionality is for descriptive stage only
            return false;
        }
        return true;
    }
    
    private void FinishTask()
    {
        // Chooses the battery transition: AbortBattery after a confirmed quit, AdvanceBatteryStage
        // on normal completion.
        if (_isAborting)
        {
            BatteryManager.AbortBattery();
        }
        else
        {
            BatteryManager.AdvanceBatteryStage();
        }
    }

    public override void FocusAcquired()
    {
        
    }

    public override void FocusLost()
    {
        
    }
}
