/*
 * Holds the settings of an ER40 stage, pairing class-level field attributes with properties by
 * key, and reports ModuleType.ER40 as its module. It replaces the inherited validation and
 * rectifier steps with versions that do not consult the StagePrecursor.
 */
using System.Collections.Generic;
using RALNOFEN.Parameters;

namespace Stimuli
{
    /// <summary>
    /// The three integer fields accept any int from int.MinValue to int.MaxValue. The two time
    /// fields are limited to 5 to 60 seconds, defaulting to 10 and 15.
    /// </summary>
    [PropertyChoiceTitle("ER40 Task", "ER40Task")]
    [PropertyChoiceInfo("The ER40 Task")]
    [StringFieldDisplay("StageLabel", "Stage Label", "ER40 Task")]
    [IntFieldDisplay("PracticeRoundsPerStim", "Practice Rounds Per Stim", 1, int.MinValue, int.MaxValue, "")]
    [IntFieldDisplay("AssessmentRoundsPerStim", "Assessment Rounds Per Stim", 16, int.MinValue, int.MaxValue, "")]
    [IntFieldDisplay("PracticeNumberOfPossibleErrors", "Practice Number of Possible Errors", 3, int.MinValue, int.MaxValue, "")]
    [DoubleFieldDisplay("CueTime", "Cue Time", 10d, 5d, 60d, "s")]
    [DoubleFieldDisplay("ResponseTime", "Response Time", 15d, 5d, 60d, "s")]
    [BoolDisplay("EnableTutorial", "Enable Tutorial", true)]
    public class ER40StageInfo : GeneralBatteryStageInfo
    {
        [DisplayInputField("PracticeRoundsPerStim")]
        public int PracticeRoundsPerStim { get; set; }

        [DisplayInputField("AssessmentRoundsPerStim")]
        public int AssessmentRoundsPerStim { get; set; }

        [DisplayInputField("PracticeNumberOfPossibleErrors")]
        public int PracticeNumberOfPossibleErrors { get; set; }

        [DisplayInputField("CueTime")]
        public double CueTime { get; set; }

        [DisplayInputField("ResponseTime")]
        public double ResponseTime { get; set; }

        [DisplayInputField("EnableTutorial")]
        public bool EnableTutorial { get; set; }

        public override string DisplayStageTypeText => "ER40 Task";
        public override string DisplayText => StageLabel;
        public override string DisplayName => StageLabel;

        /// <summary>
        /// Always reports valid without asking StagePrecursor, whereas the inherited version
        /// returns the precursor's own check.
        /// </summary>
        public override bool CurrentValuesValid()
        {
            return true;
        }

        /// <summary>
        /// Left empty, so neither this stage's own variables nor the precursor's reach the
        /// rectifier, as they would through the inherited method.
        /// </summary>
        public override void UpdateStateVarRectifier(InputRectificationContainer rectifier)
        {
        }

        /// <summary>
        /// Adds one entry to the caller's collection without clearing it or checking it for
        /// duplicates.
        /// </summary>
        public override void PopulateModuleTypes(ICollection<ModuleType> moduleTypes)
        {
            moduleTypes.Add(ModuleType.ER40);
        }
    }
}
