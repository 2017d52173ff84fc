/*
 * Holds settings shared by the drawing stages: instruction text, whether erasing is allowed, a
 * continue button delay in seconds, and whether a continue arrow is shown. DisplayText and
 * DisplayName both return StageLabel, whose default text each subclass sets through its own
 * attribute.
 */
using RALNOFEN.Parameters;
using Stimuli;

namespace ACT.Drawing
{
    [MultiLineStringFieldDisplay("Instructions", "Instructions", "")]
    [BoolDisplay("AllowErase", "Allow Erasing", false)]
    [IntFieldDisplay("ContinueButtonDelay", "Continue Button Delay", 10, 0, int.MaxValue, "s")]
    [BoolDisplay("ShowContinueArrow", "Show Continue Arrow", false)]
    public abstract class DrawingBaseStageInfo : GeneralBatteryStageInfo
    {
        public override string DisplayText => StageLabel;
        public override string DisplayName => StageLabel;

        [DisplayInputField("Instructions")]
        public string Instructions { get; set; }
        [DisplayInputField("AllowErase")]
        public bool AllowErase { get; set; }
        [DisplayInputField("ContinueButtonDelay")]
        public int ContinueButtonDelay { get; set; }
        [OverrideDefaultOrdering(1000)]
        [DisplayInputField("ShowContinueArrow")]
        public bool ShowContinueArrow { get; set; }
    }
}
