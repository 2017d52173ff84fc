/*
 * Holds the text of an instructions stage, a header and a body, with StageLabel used as its list
 * text and name. The two-argument constructor sets both texts before calling
 * BuildPartialPropertyGroup. The parameterless constructor leaves them unset.
 */
using RALNOFEN.Parameters;

namespace Stimuli
{
    [PropertyChoiceTitle("Instructions", "Instruction")]
    [PropertyChoiceInfo("Display Instructions to the user.")]
    [StringFieldDisplay("StageLabel", "Stage Label", "Instructions")]
    [StringFieldDisplay("Header", "Header", "Instructions")]
    [MultiLineStringFieldDisplay("InstructionsText", "Body", "")]
    public class InstructionsStageInfo : GeneralBatteryStageInfo
    {
        [DisplayInputField("Header")]
        public string HeaderText { get; set; }

        /// <summary>
        /// Bound to the attribute field "InstructionsText", which the editor shows as "Body".
        /// </summary>
        [DisplayInputField("InstructionsText")]
        public string InstructionsText { get; set; }

        public override string DisplayStageTypeText
        {
            get
            {
                return "Instructions";
            }
        }

        public override string DisplayText => StageLabel;

        public override string DisplayName => StageLabel;

        public InstructionsStageInfo()
        {
            
        }

        public InstructionsStageInfo(string header, string text)
        {
            HeaderText = header;
            InstructionsText = text;

            this.BuildPartialPropertyGroup();
        }
    }
}
