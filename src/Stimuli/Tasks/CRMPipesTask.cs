/*
 * Configures the CRM pipes task, whose only setting is the binary-outcome algorithm picked from
 * the seven listed types. The general task interface and the pipes-specific one both return that
 * same algorithm, and the task type is fixed as CRMPipes.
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
    [PropertyChoiceTitle("CRM Pipes", "CRMPipes")]
    public class CRMPipesTask : StimulusPropertyGroup, ITaskConfiguration, ICRMPipesTask
    {
        /// <summary>
        /// This stays null until an algorithm is chosen in the editor, so both GetAlgorithm methods
        /// return null before then.
        /// </summary>
        [AppendSelection(typeof(SimpleStaircaseAlgorithm), typeof(StagedStaircaseAlgorithm), typeof(FixedPresentationAlgorithm), typeof(ProgressiveAlgorithm), typeof(ConstantStimulusAlgorithm), typeof(AdaptiveScanAlgorithm), typeof(ScriptedAlgorithm))]
        public IBinaryOutcomeAlgorithm Algorithm { get; set; } = default;

        TaskType ITaskConfiguration.GetTaskType()
        {
            return TaskType.CRMPipes;
        }

        IAlgorithm ITaskConfiguration.GetAlgorithm()
        {
            return Algorithm;
        }

        IBinaryOutcomeAlgorithm ICRMPipesTask.GetAlgorithm()
        {
            return Algorithm;
        }
    }
}
