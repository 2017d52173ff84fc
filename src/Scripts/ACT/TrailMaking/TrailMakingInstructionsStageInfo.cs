/*
 * Configures a stage that only shows instruction text, with its own Instructions field and the
 * continue-arrow toggle inherited from TrailMakingBaseStageInfo, but no grid settings.
 */
using RALNOFEN.Parameters;

namespace ACT.TrailMaking
{
    [PropertyChoiceTitle("ACT: Trail Making Instructions", "TrailMakingInstructions")]
    [PropertyChoiceInfo("Display Instructions to the user.")]
    [StringFieldDisplay("StageLabel", "Stage Label", "Trail Making Instructions")]
    [MultiLineStringFieldDisplay("Instructions", "Instructions", "")]  
    public class TrailMakingInstructionsStageInfo : TrailMakingBaseStageInfo
    {
        [DisplayInputField("Instructions")]
        public string Instructions { get; set; }

        public override string DisplayStageTypeText => "Trail Making Instructions";
    }
}
