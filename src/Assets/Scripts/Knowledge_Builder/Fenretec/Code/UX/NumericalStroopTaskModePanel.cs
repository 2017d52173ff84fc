/*
 * A mode panel for a Numerical Stroop stage. BeginTask builds a controller from the stage info,
 * the runtime context and the study-mode flag, starts it, and offers a quit panel when quitting is
 * allowed. Normal completion and a confirmed quit both end in FinishTask, which aborts the battery
 * or advances it depending on _isAborting.
 */
using UnityEngine;
using Stimuli;
using RALNOFEN.Scripting;
using NumericalStroop;
using RALNOFEN.UI.Panels;
using System;
using RALNOFEN.Users;
using RALNOFEN.Audio;
using EvvoNex;

public class NumericalStroopTaskModePanel : ModePanel
{
    [SerializeField] private QuitPanelViewElements quitPanelViewElements = null;
    private QuitPanel _quitPanel = null;
    /// <summary>
    /// Set only by OnConfirmedQuit; FinishTask reads it to choose between aborting and advancing.
    /// </summary>
    private bool _isAborting = false;

    [SerializeField] private NumericalStroopControllerViewElements controllerViewElements = null;
    private NumericalStroopController _controller = null;


    private bool _partHasBegun = false;

    private NumericalStroopController CreateController(NumericalStroopTaskStageInfo baseStageInfo, GlobalRuntimeContext scriptContext)
    {
        return new NumericalStroopController(new NumericalStroopControllerConfig
        {
            viewElements = this.controllerViewElements,
            baseStageInfo = baseStageInfo,
            scriptContext = scriptContext,
            studyMode = this.IsStudyMode()
        });
    }

    public void BeginTask(NumericalStroopTaskStageInfo baseStageInfo, GlobalRuntimeContext scriptContext)
    {
        this._controller = this.CreateController(baseStageInfo, scriptContext);

        // ControllerDone is the completion callback; it leads to FinishTask with _isAborting still
        // false.
        this._controller.Begin(new Action(this.ControllerDone));

        this.ShowQuitPanel();
    }

    private void ControllerDone()
    {
        this.FinishTask();
    }

    private void ShowQuitPanel()
    {
        // CanQuit is false whenever PlayerData.GlobalData.IsLocked is true, and IsStudyMode reads
        // that same flag, so the quit panel appears only outside study mode.
        bool canQuit = this.CanQuit();
        if (!canQuit)
        {
            return;
        }

        // Created on first use and then reused for later stages run by this panel.
        if (this._quitPanel == null)
        {
            this._quitPanel = new QuitPanel();
        }

        this._quitPanel.Present(canQuit, this.quitPanelViewElements, this.OnConfirmedQuit);
    }

    private void OnConfirmedQuit()
    {
        this._isAborting = true;

        this.FinishTask();
    }

    private bool IsStudyMode()
    {
        return PlayerData.GlobalData.IsLocked;
    }

    private bool CanQuit()
    {
        if (PlayerData.GlobalData.IsLocked == true) return false;
        else if (this.IsStudyMode() == true) return false;
        else
            return true;
    }

    private void FinishTask()
    {
        // Only a confirmed quit sets this flag, so a controller that finishes normally always
        // advances the battery.
        if (this._isAborting)
        {
            BatteryManager.AbortBattery();
        } else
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
