/*
 * Bundles what PasatPlusTrainingController reads: the views it presents, the stage info it logs,
 * and the script context.
 */
using RALNOFEN.Scripting;
using Stimuli;

namespace PasatPlusTraining
{
    public class PasatPlusTrainingControllerConfig
    {
        public PasatPlusTrainingControllerViewElements viewElements;
        public PasatPlusTrainingStageInfo baseStageInfo;
        public GlobalRuntimeContext scriptContext;
        public bool studyMode;
    }
}
