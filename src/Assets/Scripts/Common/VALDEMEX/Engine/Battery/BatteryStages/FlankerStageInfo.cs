/*
 * Describes a Flanker stage's settings and supplies the choices its stimulus-type dropdown shows.
 * Validation and the should-run decision come from the inherited precursor, but the rectifier step
 * is replaced by an empty one.
 */
using System.Collections.Generic;
using RALNOFEN.Parameters;

namespace Stimuli
{
    [PropertyChoiceTitle("Flanker", "")]
    [StringFieldDisplay("StageLabel", "Stage Label", "Flanker")]
    [EnumDropdownDisplay("StimType", "Stim Type", FlankerEngine.StimType.Arrows, "GetStimType")]
    [IntFieldDisplay("AssessmentRoundsPerStim", "Assessment Rounds per Stim", 16, 1, int.MaxValue, "")]
    [DoubleFieldDisplay("CueTime", "Cue Time", 0.5d, 0d, double.MaxValue, "s")]
    [BoolDisplay("UsingJitter", "Using Jitter", true)]
    [BoolDisplay("SkipEndScreen", "Skip End Screen", true)]
    public class FlankerStageInfo : GeneralBatteryStageInfo
    {
        /// <summary>
        /// The dropdown attribute for this field names the static GetStimType method below by
        /// string, and that string is the only link between the two.
        /// </summary>
        [DisplayInputField("StimType")]
        public FlankerEngine.StimType StimType { get; set; }

        [DisplayInputField("CueTime")]
        public double CueTime { get; set; }

        [DisplayInputField("AssessmentRoundsPerStim")]
        public int AssessmentRoundsPerStim { get; set; }

        [DisplayInputField("UsingJitter")]
        public bool UsingJitter { get; set; }

        [DisplayInputField("SkipEndScreen")]
        public bool SkipEndScreen { get; set; }

        public override string DisplayStageTypeText => "Flanker";
        public override string DisplayText => StageLabel;
        public override string DisplayName => StageLabel;

        public override void UpdateStateVarRectifier(InputRectificationContainer rectifier)
        {
        }

        /// <summary>
        /// Builds a new list on each call with two choices, Arrows and Cats and Dogs, whose values
        /// are the enum members cast to int; no other StimType member is offered.
        /// </summary>
        public static List<ValueNamePair> GetStimType()
        {
            return new List<ValueNamePair>()
            {
                new ValueNamePair((int)FlankerEngine.StimType.Arrows, "Arrows"),
                new ValueNamePair((int)FlankerEngine.StimType.CatsDogs, "Cats and Dogs"),
            };
        }
    }
}
