/*
 * Defines the editor options for the PASAT Plus stage: a stage label plus cue-type and
 * response-type dropdowns whose choice lists come from the two static methods named in the
 * attributes.
 */
using RALNOFEN.Parameters;
using System.Collections.Generic;

namespace Stimuli
{
    [PropertyChoiceTitle("PASAT Plus Task", "PasatPlusTask", ChoiceRenderingModifier.Default)]
    [PropertyChoiceInfo("PASAT Plus Task")]
    [StringFieldDisplay("StageLabel", "Stage Label", "PASAT Plus Task")]
    [EnumDropdownDisplay("CueType", "Cue Type", (int)PasatPlusEngine.CueType.Single, "GetCueType")]
    [EnumDropdownDisplay("ResponseType", "Response Type", (int)PasatPlusEngine.ResponseType.MultipleChoice, "GetResponseType")]
    public class PasatPlusStageInfo : GeneralBatteryStageInfo
    {
        [DisplayInputField("CueType")] 
        public PasatPlusEngine.CueType CueType { get; set; }

        [DisplayInputField("ResponseType")] 
        public PasatPlusEngine.ResponseType ResponseType { get; set; }
        
        public override string DisplayStageTypeText => "PASAT Plus Task";
        public override string DisplayText => StageLabel;
        public override string DisplayName => StageLabel;

        /// <summary>
        /// Offers only CueType.Single, which is also the attribute's default, so this dropdown has
        /// one choice.
        /// </summary>
        public static List<ValueNamePair> GetCueType()
        {
            return new List<ValueNamePair>()
            {
                new ValueNamePair((int)PasatPlusEngine.CueType.Single, "Single"),
            };
        }

        /// <summary>
        /// Likewise offers only MultipleChoice, matching its default. Another engine value appears
        /// in the editor only once it is added to this list.
        /// </summary>
        public static List<ValueNamePair> GetResponseType()
        {
            return new List<ValueNamePair>()
            {
                new ValueNamePair((int)PasatPlusEngine.ResponseType.MultipleChoice, "MultipleChoice")
            };
        }
    }
}
