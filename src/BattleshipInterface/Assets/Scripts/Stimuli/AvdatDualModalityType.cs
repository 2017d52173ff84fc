using RALNOFEN.Parameters;

namespace Stimuli
{
    /// <summary>
    /// Contains information to describe a dual modality avdat test type.
    /// </summary>
    [PropertyChoiceTitle("Dual Modality", "DualModality")]
    [IntFieldDisplay("AuditoryUncuedTrialsPerLength", "Auditory Uncued Trials Per Length", 3, 0, int.MaxValue)]
    [IntFieldDisplay("AuditoryCuedTrialsPerLength", "Auditory Cued Trials Per Length", 3, 0, int.MaxValue)]
    [IntFieldDisplay("VisualUncuedTrialsPerLength", "Visual Uncued Trials Per Length", 3, 0, int.MaxValue)]
    [IntFieldDisplay("VisualCuedTrialsPerLength", "Visual Cued Trials Per Length", 3, 0, int.MaxValue)]
    [IntFieldDisplay("MinimumCorrectTrials", "Minimum Correct Trials", 4, 1, int.MaxValue)]
    public class AvdatDualModalityType : CommonPropertyGroup, IAvdatModalityType
    {
        /// <summary>
        /// Gets the amount of trials per length of each type to show. The total amount of trials per length is
        /// AuditoryUncuedTrialsPerLength + AuditoryCuedTrialsPerLength + VisualUncuedTrialsPerLength + VisualCuedTrialsPerLength
        /// </summary>
        [DisplayInputField("AuditoryUncuedTrialsPerLength")]
        public int AuditoryUncuedTrialsPerLength { get; set; }

        [DisplayInputField("AuditoryCuedTrialsPerLength")]
        public int AuditoryCuedTrialsPerLength { get; set; }

        [DisplayInputField("VisualUncuedTrialsPerLength")]
        public int VisualUncuedTrialsPerLength { get; set; }

        [DisplayInputField("VisualCuedTrialsPerLength")]
        public int VisualCuedTrialsPerLength { get; set; }

        /// <summary>
        /// Gets the amount of trials to get correct before terminating the test.
        /// </summary>
        [DisplayInputField("MinimumCorrectTrials")]
        public int MinimumCorrectTrials { get; set; }

        /// <summary>
        /// The sum of the four per-type counts, any of which may be 0. With the defaults of 3 each,
        /// this gives 12 trials per length.
        /// </summary>
        public int TotalTrialsPerLength
        {
            get { return this.AuditoryUncuedTrialsPerLength + this.AuditoryCuedTrialsPerLength + this.VisualUncuedTrialsPerLength + this.VisualCuedTrialsPerLength; }
        }
    }
}
