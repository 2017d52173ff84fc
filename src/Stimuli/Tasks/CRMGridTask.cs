/*
 * Configures the CRM grid task: whether a trial may be interrupted, whether it advances by itself,
 * the pause between trials, and the binary-outcome algorithm that drives it. The attributes make
 * these settings editable, and the algorithm is picked from the seven listed types. The same
 * algorithm is handed out through both the general task interface and the grid-specific one, and
 * the task type is fixed as CRMGrid.
 */
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms;
using RALNOFEN.Parameters.Algorithms.AdaptiveScan;
using RALNOFEN.Parameters.Algorithms.ConstantStimulus;
using RALNOFEN.Parameters.Algorithms.FixedPresentation;
using RALNOFEN.Parameters.Algorithms.Progressive;
using RALNOFEN.Parameters.Algorithms.Scripted;
using RALNOFEN.Parameters.Algorithms.SimpleStaircase;
using RALNOFEN.Parameters.Algorithms.StagedStaircase;

namespace Stimuli.Tasks
{
    [PropertyChoiceTitle("CRM Grid", "CRMGrid")]
    [BoolDisplay(nameof(Interruptible), "Interruptible", false)]
    [BoolDisplay(nameof(AutoAdvance), "Auto Advance", true)]
    public class CRMGridTask : StimulusPropertyGroup, ITaskConfiguration, ICRMGridTask
    {
        [DisplayInputField(nameof(Interruptible))]
        public bool Interruptible { get; set; } = false;

        [DisplayInputField(nameof(AutoAdvance))]
        public bool AutoAdvance { get; set; } = true;

        [AppendSelection(typeof(FixedIntertrialInterval), typeof(RovingIntertrialInterval))]
        public IIntertrialInterval IntertrialInterval { get; set; } = default;

        [AppendSelection(typeof(SimpleStaircaseAlgorithm), typeof(StagedStaircaseAlgorithm), typeof(FixedPresentationAlgorithm), typeof(ProgressiveAlgorithm), typeof(ConstantStimulusAlgorithm), typeof(AdaptiveScanAlgorithm), typeof(ScriptedAlgorithm))]
        public IBinaryOutcomeAlgorithm Algorithm { get; set; } = default;

        TaskType ITaskConfiguration.GetTaskType()
        {
            return TaskType.CRMGrid;
        }

        IAlgorithm ITaskConfiguration.GetAlgorithm()
        {
            return Algorithm;
        }

        /// <summary>
        /// GetDuration is called on each read rather than stored. IntertrialInterval starts as
        /// null, so an interval must be chosen before this is read.
        /// </summary>
        double ICRMGridTask.InterTrialInterval => IntertrialInterval.GetDuration();
        IBinaryOutcomeAlgorithm ICRMGridTask.GetAlgorithm()
        {
            return Algorithm;
        }
    }
}
