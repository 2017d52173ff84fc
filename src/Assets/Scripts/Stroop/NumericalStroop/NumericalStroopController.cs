using System;
using Stimuli;
using UnityEngine;

namespace NumericalStroop
{
    public class NumericalStroopController
    {
        private NumericalStroopControllerConfig _config;
        private System.Action _controllerDone;

        public NumericalStroopController(NumericalStroopControllerConfig config)
        {
            _config = config;
        }
        public void Begin(Action controllerDone) { 
            _controllerDone = controllerDone;
            _config.viewElements.tempTaskEngine.PARTStart(EngineDone);
        }

        private void EngineDone()
        {
            End();
        }

        public void End()
        {
            _controllerDone?.Invoke();
            _controllerDone = null;
        }
    }
}
