/*
 * Defines a drawing stage with no settings of its own beyond the shared instructions, erase, delay
 * and arrow fields and its own default label.
 */
using RALNOFEN.Parameters;

namespace ACT.Drawing
{
    [PropertyChoiceTitle("ACT: Drawing Instructions", "DrawingInstructions", ChoiceRenderingModifier.Default)]
    [PropertyChoiceInfo("Display Instructions to the user.")]
    [StringFieldDisplay("StageLabel", "Stage Label", "Drawing Instructions")]
    public class DrawingInstructionsStageInfo : DrawingBaseStageInfo
    {
        public override string DisplayStageTypeText => "Drawing Instructions";
    }
}
