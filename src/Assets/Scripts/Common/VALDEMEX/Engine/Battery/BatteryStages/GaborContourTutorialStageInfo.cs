/*
 * Holds the settings of the contour tutorial stage: a contour choice, an auto-advance flag and a
 * fade-in time. Its GetContourClass is a separate copy of the task stage's method with the same
 * bound of 39, so a change to that bound must be made in both.
 */
using System.Collections.Generic;
using RALNOFEN.Parameters;
using Vision;

namespace Stimuli
{
    [PropertyChoiceTitle("Vision: Contour Tutorial", "GaborContourTutorial")]
    [PropertyChoiceInfo("Tutorial for the vision contour task.")]
    [StringFieldDisplay("StageLabel", "Stage Label", "Contour Tutorial")]
    [EnumDropdownDisplay("Contour", "Contour", ContourClass.Circle_General, "GetContourClass")]
    [BoolDisplay("AutoAdvanceGuide", "Auto Advance Guide", false)]
    [DoubleFieldDisplay("FadeInTime", "Fade In Time", 0.5, 0.0, double.MaxValue, "s")]
    public class GaborContourTutorialStageInfo : GeneralBatteryStageInfo
    {
        [DisplayInputField("Contour")]
        public ContourClass Contour { get; set; }

        [DisplayInputField("AutoAdvanceGuide")]
        public bool AutoAdvanceGuide { get; set; }

        [DisplayInputField("FadeInTime")]
        public double FadeInTime { get; set; }

        public override string DisplayText => StageLabel;
        public override string DisplayName => StageLabel;

        /// <summary>
        /// Empty, so the inherited extraction of this stage's variables and its precursor's is
        /// skipped.
        /// </summary>
        public override void UpdateStateVarRectifier(InputRectificationContainer rectifier)
        {
        }

        public override string DisplayStageTypeText => "Gabor Contour Task";

        public static List<ValueNamePair> GetContourClass()
        {
            List<ValueNamePair> pairs = new List<ValueNamePair>(39);
            for (ContourClass i = ContourClass.Circle_General; (int)i < 39; i++)
            {
                pairs.Add(new ValueNamePair((int)i, ContourClassSerialization.ToSerializationString(i)));
            }

            return pairs;
        }
    }
}
