/*
 * Describes a free drawing stage that adds a time limit, defaulting to 600 seconds, and a switch
 * for submitting more than one drawing, on by default. Its TimeLimit is declared separately from
 * DrawingCopyStageInfo's, whose default is 120.
 */
using RALNOFEN.Parameters;

namespace ACT.Drawing
{
    [PropertyChoiceTitle("ACT: Drawing Freehand Task", "DrawingFreehandTask", ChoiceRenderingModifier.Default)]
    [PropertyChoiceInfo("Allows the user to draw anything and submit it.")]
    [StringFieldDisplay("StageLabel", "Stage Label", "Drawing Freehand Task")]
    [IntFieldDisplay("TimeLimit", "Time Limit", 600, 0, int.MaxValue, "s")]
    [BoolDisplay("SubmitMultiple", "Submit Multiple Drawings", true)]
    public class DrawingFreehandStageInfo : DrawingBaseStageInfo
    {
        public override string DisplayStageTypeText => "Drawing Freehand";

        [DisplayInputField("TimeLimit")]
        public int TimeLimit { get; set; }
        [DisplayInputField("SubmitMultiple")]
        public bool SubmitMultiple { get; set; }
    }
}
