/*
 * Runs one Numerical Stroop session. Begin stores the completion callback, notes the start time,
 * opens a general log and starts the engine with EngineDone as its callback. When the engine
 * finishes, EngineDone closes the log, adds a battery-log entry with the stage parameters and the
 * log file name, then calls End.
 */
using System;
using Stimuli;
using LightJson;
using RALNOFEN.Utility;
using UnityEngine;

namespace NumericalStroop
{
    public class NumericalStroopController
    {
        private NumericalStroopControllerConfig _config;
        private System.Action _controllerDone;
        private GeneralPartLog _log;
        private double _startTime;

        public NumericalStroopController(NumericalStroopControllerConfig config)
        {
            _config = config;
        }
        public void Begin(Action controllerDone) { 
            _controllerDone = controllerDone;
            _startTime = Epoch.Time;
            _log = LogManager.CreateGeneralLog("NumericalStroop", _config.baseStageInfo.Serialize(), _config.scriptContext.Serialize());
            _config.viewElements.tempTaskEngine.PARTStart(EngineDone, _log);
        }

        private void EngineDone()
        {
            _log.CloseFile(true);
            LogManager.GetBatteryLog().LogJsonObject("NumericalStroop", _startTime, new JsonObject { { "Parameters", _config.baseStageInfo.Serialize() }, { "Log", _log.JsonFilename } });
            End();
        }

        public void End()
        {
            // The callback is cleared after it runs, so a second End call does nothing.
            _controllerDone?.Invoke();
            _controllerDone = null;
        }
    }
}
