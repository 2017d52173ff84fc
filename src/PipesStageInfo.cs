using RALNOFEN.Parameters;
using RALNOFEN.Audio;

namespace Stimuli
{
    // The info class that defines the standard options that will be shown in the editor.
    // Keep this up to date with the prefab.

    [PropertyChoiceTitle("Pipes", "Pipes", ChoiceRenderingModifier.Default)]
    [PropertyChoiceInfo("Spatial release pipes game.")]
    [StringFieldDisplay("StageLabel", "Stage Label", "Pipes")]

    public class PipesStageInfo : GeneralBatteryStageInfo
    {
        public override string DisplayText => StageLabel;
        public override string DisplayName => StageLabel;

        /// <summary>
        /// Returns true without calling base.CurrentValuesValid, so no inherited check runs for
        /// this stage.
        /// </summary>
        public override bool CurrentValuesValid()
        {
            return true;
        }

        /// <summary>
        /// Contributes no variables to the rectifier.
        /// </summary>
        public override void UpdateStateVarRectifier(RALNOFEN.Parameters.InputRectificationContainer rectifier)
        {
            
        }
        public override string DisplayStageTypeText => "Pipes";

    }
}
