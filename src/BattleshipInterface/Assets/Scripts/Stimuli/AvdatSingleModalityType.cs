using RALNOFEN.Parameters;
using System.Collections.Generic;

namespace Stimuli
{
    /// <summary>
    /// Contains information regarding the parameters of the AvdatStageInfo.
    /// </summary>
    [PropertyChoiceTitle("Single Modality", "SingleModality")]
    [StringDropdownDisplay("StimulusType", "Stimulus Type", null, false, "GetStimulusTypes", false)]
    [BoolDisplay("IsCued", "Cued", true)]
    [IntFieldDisplay("TrialsPerLength", "Trials Per Length", 3, 1, int.MaxValue)]
    [IntFieldDisplay("MinimumCorrectTrials", "Minimum Correct Trials", 1, 1, int.MaxValue)]
    public class AvdatSingleModalityType : CommonPropertyGroup, IAvdatModalityType
    {
        /// <summary>
        /// Dropdown choices for StimulusType. GetStimulusTypes returns this same list instance, not
        /// a copy.
        /// </summary>
        private static readonly List<string> stimulusTypes = new List<string>()
        {
            "Auditory",
            "Visual"
        };

        /// <summary>
        /// Gets which stimulus type should be used.
        /// </summary>
        [DisplayInputField("StimulusType")]
        public string StimulusType { get; set; }

        /// <summary>
        /// Gets whether or not the stimulus should be cued, i.e. visualized.
        /// </summary>
        [DisplayInputField("IsCued")]
        public bool IsCued { get; set; }

        /// <summary>
        /// Gets the amount of trials of each length to present. The total amount of trials in a single-modality session is
        /// TrialsPerLength * (MaximumLength - MinimumLength + 1).
        /// </summary>
        [DisplayInputField("TrialsPerLength")]
        public int TrialsPerLength { get; set; }

        /// <summary>
        /// Gets the amount of trials to get correct before terminating the test.
        /// </summary>
        [DisplayInputField("MinimumCorrectTrials")]
        public int MinimumCorrectTrials { get; set; }

        public static List<string> GetStimulusTypes()
        {
            return stimulusTypes;
        }

        /// <summary>
        /// Only one stimulus type is shown, so the per-length total is just TrialsPerLength. With
        /// the defaults of 3 trials and lengths 5 to 7, the formula above gives 3 × 3 = 9 trials.
        /// </summary>
        public int TotalTrialsPerLength
        {
            get { return this.TrialsPerLength; }
        }
    }
}
