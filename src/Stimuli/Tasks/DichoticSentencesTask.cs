/*
 * Configures the dichotic sentences task: whether sentences are masked, how long feedback shows,
 * the pause between trials, and the binary-outcome algorithm. The task screen reads these through
 * ISentenceTaskParameters, which takes the pause from the chosen interval object and converts the
 * feedback time from milliseconds to seconds. Both interfaces return the same algorithm, and the
 * task type is fixed as DSI.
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
    [PropertyChoiceTitle("Dichotic Sentences", "DSI")]
    [BoolDisplay(nameof(MaskSentences), "Mask Sentences", false)]
    [DoubleFieldDisplay(nameof(FeedbackDuration), "Feedback Duration", 500.0, 0.0, 10000.0, "ms")]
    public class DichoticSentencesTask : StimulusPropertyGroup, ITaskConfiguration, ISentenceTaskParameters
    {
        [DisplayInputField(nameof(MaskSentences))]
        public bool MaskSentences { get; set; } = false;

        [DisplayInputField(nameof(FeedbackDuration))]
        public double FeedbackDuration { get; set; } = 500.0;

        [AppendSelection(typeof(FixedIntertrialInterval), typeof(RovingIntertrialInterval))]
        public IIntertrialInterval IntertrialInterval { get; set; } = default;

        [AppendSelection(typeof(SimpleStaircaseAlgorithm), typeof(StagedStaircaseAlgorithm), typeof(FixedPresentationAlgorithm), typeof(ProgressiveAlgorithm), typeof(ConstantStimulusAlgorithm), typeof(AdaptiveScanAlgorithm), typeof(ScriptedAlgorithm))]
        public IBinaryOutcomeAlgorithm Algorithm { get; set; } = default;

        TaskType ITaskConfiguration.GetTaskType()
        {
            return TaskType.DSI;
        }

        IAlgorithm ITaskConfiguration.GetAlgorithm()
        {
            return Algorithm;
        }

        /// <summary>
        /// The interval's duration is passed on as given, with no unit conversion, unlike the
        /// feedback duration below. The interval starts as null, so one must be chosen before this
        /// is read.
        /// </summary>
        double ISentenceTaskParameters.InterTrialInterval => IntertrialInterval.GetDuration();
        /// <summary>
        /// For example, the default 500 ms becomes 0.5 s.
        /// </summary>
        double ISentenceTaskParameters.FeedbackDuration => 0.001 * FeedbackDuration;
        IBinaryOutcomeAlgorithm ISentenceTaskParameters.GetAlgorithm()
        {
            return Algorithm;
        }
    }
}
