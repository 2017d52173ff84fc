/*
 * Holds progress settings that a configuration stage can select: a maximum progress value, a flag
 * for showing percentage text, and a progress output with an editable variable key.
 */
using RALNOFEN.Parameters;

namespace Stimuli
{
    [PropertyChoiceTitle("Progress Options", "ProgressOptions")]
    [DoubleFieldDisplay("MaxProgress", "Maximum Progress")]
    [StringFieldDisplay("CurProgress", "Progress Variable", "progress")]
    [BoolDisplay("ShowProgressText", "Show Progress Text (%)", true)]
    public class ProgressConfigurationOptions : CommonPropertyGroup, IBatteryStageConfiguration
    {
        /// <summary>
        /// Fixed name, shown by a configuration stage as "Configure: Progress".
        /// </summary>
        public string BatteryStageName => "Progress";

        [DisplayInputField("MaxProgress")]
        public double MaxProgress { get; set; }
        /// <summary>
        /// An output whose variable name is set through CurProgressKey. Nothing in this class
        /// relates it to MaxProgress.
        /// </summary>
        [OutputField("CurProgress")]
        public double CurProgress { get; set; }
        [DisplayOutputFieldKey("CurProgress")]
        public string CurProgressKey { get; set; }
        [DisplayInputField("ShowProgressText")]
        public bool ShowProgressText { get; set; }
    }
}
