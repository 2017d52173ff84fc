/*
 * Plain bundle handed to the controller: scene view elements, stage parameters, a script context
 * and a study-mode flag.
 */
using Stimuli;
using UnityEngine;

namespace NumericalStroop
{
    public class NumericalStroopControllerConfig
    {
        public NumericalStroopControllerViewElements viewElements;
        public NumericalStroopTaskStageInfo baseStageInfo;
        public RALNOFEN.Scripting.GlobalRuntimeContext scriptContext;
        public bool studyMode;
    }
}
