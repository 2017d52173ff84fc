/*
 * Declares the Space Race stage type for the stage picker; its displayed text and its name both
 * come from the stage label, while its type text is fixed.
 */
using RALNOFEN.Parameters;

namespace Stimuli
{
    [PropertyChoiceTitle("Space Race", "SpaceRace", ChoiceRenderingModifier.Default)]
    [PropertyChoiceInfo("Spatial release space race game.")]
    [StringFieldDisplay("StageLabel", "Stage Label", "Space Race")]
    public class SpaceRaceStageInfo : GeneralBatteryStageInfo
    {
        public override string DisplayText => StageLabel;

        public override string DisplayName => StageLabel;

        public override string DisplayStageTypeText => "Space Race";
    }
}
