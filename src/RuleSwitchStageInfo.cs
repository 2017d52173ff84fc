/*
 * Declares the rule-switch stage's editor settings: stimulus type, which rule comes first, a
 * pre-task time, set counts for mixed, shape and color blocks, and whether to skip the end screen.
 * Two static methods named in the attributes supply the dropdown choices. Validation always
 * passes, and the stage registers nothing with the rectifier.
 */
using RALNOFEN.Parameters;
using System.Collections.Generic;

namespace Stimuli
{
    // The info class that defines the standard options that will be shown in the editor.
    // Keep this up to date with the prefab.

    [PropertyChoiceTitle("Rule Switch Task", "RuleSwitchTask", ChoiceRenderingModifier.Default)]
    [PropertyChoiceInfo("The Rule Switch Task")]
    [StringFieldDisplay("StageLabel", "Stage Label", "Rule Switch Task")]
    [EnumDropdownDisplay("StimType", "Stim Type", (int)RuleSwitchEngine.StimType.Shapes, "GetStimType")]
    [IntFieldDisplay("MixedAssessmentSets", "Mixed Assessment Sets (8)", 8, 0, 50)]
    [IntFieldDisplay("ShapeAssessmentSets", "Shape Assessment Sets (4)", 5, 0, 50)]
    [IntFieldDisplay("ColorAssessmentSets", "Color Assessment Sets (4)", 5, 0, 50)]
    [DoubleFieldDisplay("PreTaskTime", "Pre Task Time", 0.5, 0.01, double.MaxValue, "s")]
    [EnumDropdownDisplay("FirstAssessment", "First Assessment", (int)RuleSwitchEngine.FirstAssessment.Shapes, "GetFirstType")]
    [BoolDisplay("SkipEndScreen", "Skip End Screen", true)]
    public class RuleSwitchStageInfo : GeneralBatteryStageInfo
    {

        // This piece of data is attributed with the display key "StimType"
        [DisplayInputField("StimType")]
        public RuleSwitchEngine.StimType StimType { get; set; }


        [DisplayInputField("FirstAssessment")]
        public RuleSwitchEngine.FirstAssessment FirstAssessment { get; set; }

        [DisplayInputField("PreTaskTime")]
        public double PreTaskTime { get; set; }

        [DisplayInputField("MixedAssessmentSets")]
        public int MixedAssessmentSets { get; set; }
        [DisplayInputField("ColorAssessmentSets")]
        public int ColorAssessmentSets { get; set; }
        [DisplayInputField("ShapeAssessmentSets")]
        public int ShapeAssessmentSets { get; set; }

        [DisplayInputField("SkipEndScreen")]
        public bool SkipEndScreen { get; set; }

        public override string DisplayStageTypeText => "Rule Switch Task";
        public override string DisplayText => StageLabel;
        public override string DisplayName => StageLabel;

        /// <summary>
        /// Returns true without consulting the base class, so no setting here can block the stage.
        /// </summary>
        public override bool CurrentValuesValid()
        {
            return true;
        }

        /// <summary>
        /// Empty, so this stage adds no keys to the rectifier's variable lists.
        /// </summary>
        public override void UpdateStateVarRectifier(RALNOFEN.Parameters.InputRectificationContainer rectifier)
        {
            
        }

        /// <summary>
        /// Gotta have this for the Enum Dropdown
        /// </summary>
        /// <returns></returns>
        public static List<ValueNamePair> GetStimType()
        {
            // Animals is labelled "Cats and Dogs" in the dropdown, but the stored value is still
            // the enum's int.
            return new List<ValueNamePair>()
            {
                new ValueNamePair((int)RuleSwitchEngine.StimType.Shapes, "Shapes"),
                new ValueNamePair((int)RuleSwitchEngine.StimType.Animals, "Cats and Dogs"),
            };
        }

        /// <summary>
        /// Linked to the FirstAssessment dropdown through the name GetFirstType in the class
        /// attribute, so renaming this method breaks that link.
        /// </summary>
        public static List<ValueNamePair> GetFirstType()
        {
            return new List<ValueNamePair>()
            {
                new ValueNamePair((int)RuleSwitchEngine.FirstAssessment.Shapes, "Shapes"),
                new ValueNamePair((int)RuleSwitchEngine.FirstAssessment.Colors, "Colors"),
            };
        }

    }
}
