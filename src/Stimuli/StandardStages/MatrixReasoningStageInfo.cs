/*
 * Holds the settings of the matrix reasoning stage. These are a tutorial toggle, the allowed
 * tutorial errors (0 upward, default 3), an ending-score toggle and a form number picked from a
 * dropdown. Each input is paired with a key string through DisplayInputFieldKey.
 */
using RALNOFEN.Parameters;
using System.Collections.Generic;

namespace Stimuli
{
    [PropertyChoiceTitle("Cognitive: Matrix Reasoning", "MatrixReasoning")]
    [StringFieldDisplay("StageLabel", "Stage Label", "Matrix Reasoning")]
    [BoolDisplay("ShowTutorial", "Show Tutorial", true)]
    [IntFieldDisplay("TutorialAllowedErrors", "Tutorial Allowed Errors", 3, 0, int.MaxValue)]
    [BoolDisplay("ShowScore", "Show Ending Score", false)]
    [EnumDropdownDisplay("FormNumber", "Form Number", 0, nameof(GetProblemSet))]
    public class MatrixReasoningStageInfo : GeneralBatteryStageInfo
    {
        [DisplayInputField("ShowTutorial")]
        public bool ShowTutorial { get; set; }
        [DisplayInputFieldKey("ShowTutorial")]
        public string ShowTutorialKey { get; set; }

        [DisplayInputField("TutorialAllowedErrors")]
        public int TutorialAllowedErrors { get; set; }
        [DisplayInputFieldKey("TutorialAllowedErrors")]
        public string TutorialAllowedErrorsKey { get; set; }

        /// <summary>
        /// The property is named ShowEndingScore but is bound by the string "ShowScore"; the
        /// binding uses that string, not the property name.
        /// </summary>
        [DisplayInputField("ShowScore")]
        public bool ShowEndingScore { get; set; }
        [DisplayInputFieldKey("ShowScore")]
        public string ShowEndingScoreKey { get; set; }

        /// <summary>
        /// Stores the selected dropdown value from GetProblemSet, with default 0, which is Problem
        /// Set A.
        /// </summary>
        [DisplayInputField("FormNumber")]
        public int FormNumber { get; set; }
        [DisplayInputFieldKey("FormNumber")]
        public string FormNumberKey{ get; set; }

        public override string DisplayStageTypeText
        {
            get
            {
                return "UCMRT";
            }
        }

        public override string DisplayText => StageLabel;

        public override string DisplayName => StageLabel;

        /// <summary>
        /// Option values are 0, 1 and 3, so Problem Set D stores 3 and no option stores 2.
        /// </summary>
        public static List<RALNOFEN.Parameters.ValueNamePair> GetProblemSet()
        {
            return new List<RALNOFEN.Parameters.ValueNamePair>()
            {
                new RALNOFEN.Parameters.ValueNamePair(0, "Problem Set A"),
                new RALNOFEN.Parameters.ValueNamePair(1, "Problem Set B"),
                new RALNOFEN.Parameters.ValueNamePair(3, "Problem Set D"),
            };
        }
    }
}
