/*
 * Abstract base for trail making stages: adds a continue-arrow toggle that is off by default, and
 * shows the stage's StageLabel as both its display text and its name.
 */
using RALNOFEN.Parameters;
using Stimuli;

namespace ACT.TrailMaking
{
    [BoolDisplay("ShowContinueArrow", "Show Continue Arrow")]  
    public abstract class TrailMakingBaseStageInfo : GeneralBatteryStageInfo
    {
        [OverrideDefaultOrdering(1000)]
        [DisplayInputField("ShowContinueArrow")]
        public bool ShowContinueArrow { get; set; } = false;
        
        public override string DisplayText => StageLabel;
        public override string DisplayName => StageLabel;
    }
}
