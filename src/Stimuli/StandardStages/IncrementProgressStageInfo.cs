/*
 * Holds the settings of an increment-progress stage. These are the step value, whose editor field
 * defaults to 1 with a range of 0 to double.MaxValue, and a key paired with that field. The stage
 * is labelled by StageLabel and is marked not testable.
 */
using RALNOFEN.Parameters;

namespace Stimuli
{
    [PropertyChoiceTitle("Global: Increment Progress", "IncrementProgress")]
    [StringFieldDisplay("StageLabel", "Stage Label", "Increment Progress")]
    [DoubleFieldDisplay("IncrementBy", "Increment By", 1, 0, double.MaxValue)]
    [StringFieldDisplay("CurProgress", "Current Progress Variable", "progress")]
    public class IncrementProgressStageInfo : GeneralBatteryStageInfo
    {
        [DisplayInputField("IncrementBy")]
        public double IncrementBy { get; set; }
        /// <summary>
        /// Key string paired with the IncrementBy input field through DisplayInputFieldKey.
        /// </summary>
        [DisplayInputFieldKey("IncrementBy")]
        public string IncrementByKey { get; set; }

        public override string DisplayStageTypeText { get { return "Increment Progress"; } }
        public override string DisplayText { get { return StageLabel; } }
        public override string DisplayName { get { return StageLabel; } }
        public override bool IsTestable { get { return false; } }
    }
}
