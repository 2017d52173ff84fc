/*
 * Configures the dial task: the labels shown, whether bounds are masked, the pauses, the turning
 * per step, the step range and starting step, and a response-collection algorithm. The settings
 * reach the task screen through IDialTaskParameters, which converts the pauses to seconds. When a
 * step is set, SetStepValue first checks it against the range and then lets the algorithm present
 * it. The final step comes back through SetOutputStepValue and is published under the chosen
 * output key.
 */
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms;
using RALNOFEN.Parameters.Algorithms.FixedCollection;

namespace Stimuli.Tasks
{
    /// <summary>
    /// The dial task: the participant turns a dial through steps (-StepRange to StepRange) until the sound is
    /// as asked; each step the dial stops at moves the parameters linked to the algorithm.
    /// </summary>
    [PropertyChoiceTitle("Dial Task", "DialTask")]
    [StringFieldDisplay(nameof(TitleText), "Title Text", "Turn the dial")]
    [StringFieldDisplay(nameof(IncreaseText), "Increase Text", "More")]
    [StringFieldDisplay(nameof(DecreaseText), "Decrease Text", "Less")]
    [BoolDisplay(nameof(MaskBounds), "Mask Bounds", true)]
    [DoubleFieldDisplay(nameof(InterTrialDuration), "InterTrial Duration", 1000.0, 0.0, 100000.0, "ms")]
    [DoubleFieldDisplay(nameof(InterStimulusDuration), "InterStimulus Duration", 250.0, 0.0, 100000.0, "ms")]
    [DoubleFieldDisplay(nameof(RotationsPerStep), "Rotations Per Step", 0.05, 0.001, 10.0, "turns")]
    [IntFieldDisplay(nameof(StepRange), "Step Range", 10, 1, 1000, "steps")]
    [IntFieldDisplay(nameof(InitialStepValue), "Initial Step", 0, -1000, 1000, "steps")]
    [StringFieldDisplay("OutputStepValue", "Output Step Value", "")]
    public class DialTask : StimulusPropertyGroup, ITaskConfiguration, IDialTaskParameters
    {
        [DisplayInputField(nameof(TitleText))]
        public string TitleText { get; set; } = "Turn the dial";

        [DisplayInputField(nameof(IncreaseText))]
        public string IncreaseText { get; set; } = "More";

        [DisplayInputField(nameof(DecreaseText))]
        public string DecreaseText { get; set; } = "Less";

        [DisplayInputField(nameof(MaskBounds))]
        public bool MaskBounds { get; set; } = true;

        [DisplayInputField(nameof(InterTrialDuration))]
        public double InterTrialDuration { get; set; } = 1000.0;

        [DisplayInputField(nameof(InterStimulusDuration))]
        public double InterStimulusDuration { get; set; } = 250.0;

        [DisplayInputField(nameof(RotationsPerStep))]
        public double RotationsPerStep { get; set; } = 0.05;

        /// <summary>
        /// Accepted steps run from -StepRange to StepRange inclusive, so the default of 10 allows
        /// 21 positions, from -10 to 10.
        /// </summary>
        [DisplayInputField(nameof(StepRange))]
        public int StepRange { get; set; } = 10;

        /// <summary>
        /// The editor's range for this field, -1000 to 1000, doesn't depend on StepRange, so only
        /// the check in SetStepValue keeps a step within the dial's range.
        /// </summary>
        [DisplayInputField(nameof(InitialStepValue))]
        public int InitialStepValue { get; set; } = 0;

        [DisplayOutputFieldKey("OutputStepValue")]
        public string OutputStepValueKey { get; set; }

        [OutputField("OutputStepValue")]
        public double OutputStepValue { get; set; }

        [AppendSelection(typeof(FixedCollectionAlgorithm), typeof(ExpandingCollectionAlgorithm), typeof(ScriptedCollectionAlgorithm))]
        public IResponseCollectionAlgorithm Algorithm { get; set; } = default;

        TaskType ITaskConfiguration.GetTaskType()
        {
            return TaskType.DialTask;
        }

        IAlgorithm ITaskConfiguration.GetAlgorithm()
        {
            return Algorithm;
        }

        // The engine counts in seconds; the configuration holds milliseconds.
        double IDialTaskParameters.InterTrialDuration => 0.001 * InterTrialDuration;
        /// <summary>
        /// For example, the default 250 ms becomes 0.25 s, and the default 1000 ms inter-trial
        /// pause becomes 1 s.
        /// </summary>
        double IDialTaskParameters.InterStimulusDuration => 0.001 * InterStimulusDuration;

        /// <summary>
        /// With StepRange 10, a step of 10 or -10 passes the check, while 11 returns OutOfBounds
        /// without touching the algorithm. If the algorithm isn't a ResponseCollectionAlgorithm,
        /// nothing is presented and the step is reported as a success.
        /// </summary>
        StepStatus IDialTaskParameters.SetStepValue(int stepNumber)
        {
            if (System.Math.Abs(stepNumber) > StepRange)
            {
                return StepStatus.OutOfBounds;
            }

            return Algorithm is ResponseCollectionAlgorithm collection ? collection.PresentStep(stepNumber) : StepStatus.Success;
        }

        /// <summary>
        /// This only stores the value. The OutputField attribute on OutputStepValue is what
        /// publishes it under OutputStepValueKey.
        /// </summary>
        void IResponseCollectionTask.SetOutputStepValue(double stepValue)
        {
            OutputStepValue = stepValue;
        }

        IResponseCollectionAlgorithm IResponseCollectionTask.GetAlgorithm()
        {
            return Algorithm;
        }
    }
}
