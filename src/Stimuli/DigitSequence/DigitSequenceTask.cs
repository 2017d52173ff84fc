/*
 * Holds the task-level settings for a digit-sequence run: feedback display, whether it can be
 * interrupted, the intertrial interval, the adaptive or fixed algorithm that drives trials, and
 * the digit language. It exposes these through explicit ITaskConfiguration and IDigitSequenceTask
 * members, so callers see them only through those interfaces. The language dropdown is limited to
 * English and Spanish by GetDigitLanguages.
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
using System.Collections.Generic;

namespace Stimuli.DigitSequence
{
    [PropertyChoiceTitle("Digit Sequence", "")]
    [BoolDisplay(nameof(DisplayFeedback), "Display Feedback", true)]
    [BoolDisplay("Interruptable", "Interruptible", false)]
    [EnumDropdownDisplay(nameof(DigitLanguage), "Language", 0, nameof(GetDigitLanguages))]
    public class DigitSequenceTask : StimulusPropertyGroup, ITaskConfiguration, IDigitSequenceTask
    {
        [DisplayInputField(nameof(DisplayFeedback))]
        public bool DisplayFeedback { get; set; } = false;

        /// <summary>
        /// The key "Interruptable" must match the BoolDisplay attribute on the class for this field
        /// to be bound to it.
        /// </summary>
        [DisplayInputField("Interruptable")]
        public bool Interruptible { get; set; } = false;

        [AppendSelection(typeof(FixedIntertrialInterval), typeof(RovingIntertrialInterval))]
        public IIntertrialInterval IntertrialInterval { get; set; } = default;

        [AppendSelection(typeof(SimpleStaircaseAlgorithm), typeof(StagedStaircaseAlgorithm), typeof(FixedPresentationAlgorithm), typeof(ProgressiveAlgorithm), typeof(ConstantStimulusAlgorithm), typeof(AdaptiveScanAlgorithm), typeof(ScriptedAlgorithm))]
        public IBinaryOutcomeAlgorithm Algorithm { get; set; } = default;

        [DisplayInputField(nameof(DigitLanguage))]
        public AVDAT.AVDATLanguage DigitLanguage { get; set; } = default;
        /// <summary>
        /// The enum values are cast to int because the dropdown pairs integer values with display
        /// names.
        /// </summary>
        public static List<ValueNamePair> GetDigitLanguages()  
        {
            return new List<ValueNamePair>()
            {
                new ValueNamePair((int)AVDAT.AVDATLanguage.English, "English"),
                new ValueNamePair((int)AVDAT.AVDATLanguage.Spanish, "Spanish")
            };
        }

        TaskType ITaskConfiguration.GetTaskType()
        {
            return TaskType.DigitSequence;
        }

        IAlgorithm ITaskConfiguration.GetAlgorithm()
        {
            return Algorithm;
        }

        bool IDigitSequenceTask.DisplayFeedback => DisplayFeedback;
        /// <summary>
        /// Calls GetDuration on every access, so a roving interval can give a different value each
        /// time it is read.
        /// </summary>
        double IDigitSequenceTask.InterTrialInterval => IntertrialInterval.GetDuration();
        bool IDigitSequenceTask.Interruptible => Interruptible;
        IBinaryOutcomeAlgorithm IDigitSequenceTask.GetAlgorithm()
        {
            return Algorithm;
        }
    }
}
