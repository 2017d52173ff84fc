/*
 * Holds the settings of a Gabor contour task stage and builds the three lists its enum dropdowns
 * show. Each EnumDropdownDisplay attribute names one of the static Get methods below. Each of
 * those methods walks its enum by integer value, from a starting member up to a fixed bound, and
 * pairs each int with that enum's serialization string. The rectifier step is replaced by an empty
 * one, while validation and the should-run decision stay with the inherited StagePrecursor.
 */
using System.Collections.Generic;
using RALNOFEN.Parameters;
using Vision;

namespace Stimuli
{
    [PropertyChoiceTitle("Vision: Contour Task", "GaborContourTask")]
    [PropertyChoiceInfo("Vision contour task. Find a shape hidden in a field of gabors.")]
    [StringFieldDisplay("StageLabel", "Stage Label", "Contour Task")]
    [EnumDropdownDisplay("Contour", "Contour", ContourClass.Circle_General, "GetContourClass")]
    [EnumDropdownDisplay("Parameter", "Parameter", ContourAdaptiveParameter.None, "GetContourAdaptiveParameter")]
    [EnumDropdownDisplay("Regeneration", "Regeneration", ContourRegeneration.None, "GetContourRegenerationParameter")]
    [DoubleFieldDisplay("Duration", "Duration", 300.0, 1.0, double.MaxValue, "s")]
    [IntFieldDisplay("ReversalCount", "Reversal Count", 5, 1, int.MaxValue, "reversals")]
    [IntFieldDisplay("MaxTrials", "Max Trials", 60, 1, int.MaxValue, "trials")]
    [DoubleFieldDisplay("InducerMultiplier", "Inducer Multiplier", 1.0, 0.0, double.MaxValue, "x")]
    [BoolDisplay("AutoAdvanceGuide", "Auto Advance Guide", false)]
    [BoolDisplay("EnableDistractor", "Enable Distractor", false)]
    [DoubleFieldDisplay("FadeInTime", "Fade In Time", 0.5, 0.0, double.MaxValue, "s")]
    [DoubleFieldDisplay("GoldTime", "Gold Time", 2.5, 0.0, double.MaxValue, "s")]
    [DoubleFieldDisplay("SilverTime", "Silver Time", 3.0, 0.0, double.MaxValue, "s")]
    [DoubleFieldDisplay("MissTime", "Miss Time", 4.0, 0.0, double.MaxValue, "s")]
    public class GaborContourTaskStageInfo : GeneralBatteryStageInfo
    {
        [DisplayInputField("Contour")]
        public ContourClass Contour { get; set; }

        [DisplayInputField("Parameter")]
        public ContourAdaptiveParameter Parameter { get; set; }

        [DisplayInputField("Regeneration")]
        public ContourRegeneration Regeneration { get; set; }

        /// <summary>
        /// The bounds set only a floor. Duration must be at least 1 second, ReversalCount and
        /// MaxTrials at least 1, and InducerMultiplier and the four times at least 0, with
        /// int.MaxValue or double.MaxValue as the top.
        /// </summary>
        [DisplayInputField("Duration")]
        public double Duration { get; set; }

        [DisplayInputField("ReversalCount")]
        public int ReversalCount { get; set; }

        [DisplayInputField("MaxTrials")]
        public int MaxTrials { get; set; }

        [DisplayInputField("InducerMultiplier")]
        public double InducerMultiplier { get; set; }

        [DisplayInputField("AutoAdvanceGuide")]
        public bool AutoAdvanceGuide { get; set; }

        [DisplayInputField("EnableDistractor")]
        public bool EnableDistractor { get; set; }

        [DisplayInputField("FadeInTime")]
        public double FadeInTime { get; set; }

        /// <summary>
        /// Gold, Silver and Miss times default to 2.5, 3.0 and 4.0 seconds; they are separate
        /// fields, and this class does not relate them.
        /// </summary>
        [DisplayInputField("GoldTime")]
        public double GoldTime { get; set; }

        [DisplayInputField("SilverTime")]
        public double SilverTime { get; set; }

        [DisplayInputField("MissTime")]
        public double MissTime { get; set; }

        public override string DisplayText => StageLabel;
        public override string DisplayName => StageLabel;

        public override void UpdateStateVarRectifier(InputRectificationContainer rectifier)
        {
        }

        /// <summary>
        /// The tutorial stage returns this same type text.
        /// </summary>
        public override string DisplayStageTypeText => "Gabor Contour Task";

        /// <summary>
        /// The bound of 39 and the capacity are fixed numbers, so a ContourClass value of 39 or
        /// more never appears in the list. If Circle_General is 0, for example, the loop yields
        /// values 0 through 38, 39 pairs. The tutorial stage has its own copy of this method with
        /// the same bound.
        /// </summary>
        public static List<ValueNamePair> GetContourClass()
        {
            List<ValueNamePair> pairs = new List<ValueNamePair>(39);
            for (ContourClass i = ContourClass.Circle_General; (int)i < 39; i++)
            {
                pairs.Add(new ValueNamePair((int)i, ContourClassSerialization.ToSerializationString(i)));
            }

            return pairs;
        }

        /// <summary>
        /// Same pattern with a bound of 4: counting up from None and stopping before integer 4, so
        /// if None is 0 the list has four pairs.
        /// </summary>
        public static List<ValueNamePair> GetContourAdaptiveParameter()
        {
            List<ValueNamePair> pairs = new List<ValueNamePair>(4);
            for (ContourAdaptiveParameter i = ContourAdaptiveParameter.None;
                 (int)i < 4;
                 i++)
            {
                pairs.Add(new ValueNamePair((int)i, ContourAdaptiveParameterSerialization.ToSerializationString(i)));
            }

            return pairs;
        }

        /// <summary>
        /// Same pattern with a bound of 3, starting at None; a larger enum needs this number raised
        /// for the new members to show.
        /// </summary>
        public static List<ValueNamePair> GetContourRegenerationParameter()
        {
            List<ValueNamePair> pairs = new List<ValueNamePair>(3);
            for (ContourRegeneration i = ContourRegeneration.None; (int)i < 3; i++)
            {
                pairs.Add(new ValueNamePair((int)i, ContourRegenerationSerialization.ToSerializationString(i)));
            }

            return pairs;
        }
    }
}
