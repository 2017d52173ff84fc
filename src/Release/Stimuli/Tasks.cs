/*
 * Declares five battery stage types that the parameter editor can choose from, each a
 * GeneralBatteryStageInfo with its own title and stage-type text. For each type, DisplayText and
 * DisplayName return the editable StageLabel, and only DisplayStageTypeText is fixed. The PASAT
 * stage adds two enum settings, and each of their dropdowns is filled from a static method on the
 * class that offers a single option.
 */
using RALNOFEN.Parameters;
using System.Collections.Generic;
using UnityEngine;

namespace Stimuli
{
    /// <summary>
    /// The third argument of the StageLabel field repeats the task's title, so a fresh stage shows
    /// that title until its label is edited.
    /// </summary>
    [PropertyChoiceTitleAttribute("Magnitude Comparison Task", "MagnitudeComparisonTask")]
    [PropertyChoiceInfoAttribute("Magnitude Comparison Task")]
    [StringFieldDisplayAttribute("StageLabel", "Stage Label", "Magnitude Comparison Task")]
    public class MagnitudeComparisonTaskStageInfo : GeneralBatteryStageInfo
    {
        public override string DisplayStageTypeText
        {
            get
            {
                return "Magnitude Comparison Task";
            }
        }

        public override string DisplayText
        {
            get
            {
                // DisplayText and DisplayName both return StageLabel, so renaming the stage
                // changes both.
                return StageLabel;
            }
        }

        public override string DisplayName
        {
            get
            {
                return StageLabel;
            }
        }
    }

    [PropertyChoiceTitleAttribute("Number Line Task", "NumberLineTask")]
    [PropertyChoiceInfoAttribute("Number Line Task")]
    [StringFieldDisplayAttribute("StageLabel", "Stage Label", "Number Line Task")]
    public class NumberLineTaskStageInfo : GeneralBatteryStageInfo
    {
        public override string DisplayStageTypeText
        {
            get
            {
                return "Number Line Task";
            }
        }

        public override string DisplayText
        {
            get
            {
                return StageLabel;
            }
        }

        public override string DisplayName
        {
            get
            {
                return StageLabel;
            }
        }
    }

    [PropertyChoiceTitleAttribute("PASAT Plus Training", "PasatPlusTraining")]
    [PropertyChoiceInfo("PASAT Plus Training")]
    [EnumDropdownDisplayAttribute("CueType", "Cue Type", 0, "GetCueType")]
    [EnumDropdownDisplayAttribute("ResponseType", "Response Type", 1, "GetResponseType")]
    [StringFieldDisplayAttribute("StageLabel", "Stage Label", "PASAT Plus Training")]
    public class PasatPlusTrainingStageInfo : GeneralBatteryStageInfo
    {
        [DisplayInputField("CueType")]
        public PasatPlusTraining.PasatPlusTrainingProperties.CueType CueType { get; set; }

        [DisplayInputField("ResponseType")]
        public PasatPlusTraining.PasatPlusTrainingProperties.ResponseType ResponseType { get; set; }

        /// <summary>
        /// This fixed text adds "Task" and so differs from the choice title "PASAT Plus Training".
        /// </summary>
        public override string DisplayStageTypeText
        {
            get
            {
                return "PASAT Plus Training Task";
            }
        }

        public override string DisplayText
        {
            get
            {
                return StageLabel;
            }
        }

        public override string DisplayName
        {
            get
            {
                return StageLabel;
            }
        }

        /// <summary>
        /// Only Single is listed, so the dropdown offers one cue type, whatever else the enum
        /// holds.
        /// </summary>
        public static List<ValueNamePair> GetCueType()
        {
            return new List<ValueNamePair>
            {
                new ValueNamePair((int)PasatPlusTraining.PasatPlusTrainingProperties.CueType.Single, "Single"),
            };
        }

        /// <summary>
        /// In the same way, MultipleChoice is the only response type offered.
        /// </summary>
        public static List<ValueNamePair> GetResponseType()
        {
            return new List<ValueNamePair>
            {
                new ValueNamePair((int)PasatPlusTraining.PasatPlusTrainingProperties.ResponseType.MultipleChoice, "MultipleChoice"),
            };
        }
    }

    [PropertyChoiceTitleAttribute("Running Span Task", "RunningSpanTask")]
    [PropertyChoiceInfoAttribute("Running Span Task")]
    [StringFieldDisplayAttribute("StageLabel", "Stage Label", "Running Span Task")]
    public class RunningSpanTaskStageInfo : GeneralBatteryStageInfo
    {
        public override string DisplayStageTypeText
        {
            get
            {
                return "Running Span Task";
            }
        }

        public override string DisplayText
        {
            get
            {
                return StageLabel;
            }
        }

        public override string DisplayName
        {
            get
            {
                return StageLabel;
            }
        }
    }

    [PropertyChoiceTitleAttribute("Numerical Stroop Task", "NumericalStroopTask")]
    [PropertyChoiceInfoAttribute("Numerical Stroop Task")]
    [StringFieldDisplayAttribute("StageLabel", "Stage Label", "Numerical Stroop Task")]
    public class NumericalStroopTaskStageInfo : GeneralBatteryStageInfo
    {
        public override string DisplayStageTypeText
        {
            get
            {
                return "Numerical Stroop Task";
            }
        }

        public override string DisplayText
        {
            get
            {
                return StageLabel;
            }
        }

        public override string DisplayName
        {
            get
            {
                return StageLabel;
            }
        }
    }
}
