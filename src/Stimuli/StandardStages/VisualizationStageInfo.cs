using RALNOFEN.Parameters;
using RALNOFEN.Scripting;

namespace Stimuli
{
    /// <summary>
    /// Shows the stimuli of an assessment on the visualization screen instead of running it
    /// (BatteryManager.VisualizeAssessment runs a battery of this one stage).
    /// </summary>
    [PropertyChoiceTitle("Visualization", "Visualization")]
    [PropertyChoiceInfo("Visualize the stimuli of an Auditory Assessment.")]
    public class VisualizationStageInfo : BatteryStageInfo
    {
        [AppendSelection(typeof(AssessmentInfo))]
        public AssessmentInfo AssessmentInfo { get; set; }

        public override string DisplayStageTypeText => "Visualization";

        public override string DisplayText => "Visualization: " + AssessmentInfo.Name;

        public override string DisplayName => AssessmentInfo.Name;

        public override bool IsTestable => false;

        public override bool IsVisualizable => false;

        public override bool UsesStandardEditor => false;

        public VisualizationStageInfo()
        {

        }

        public VisualizationStageInfo(AssessmentInfo assessmentInfo)
        {
            AssessmentInfo = assessmentInfo;
            ((IPropertyGroup)AssessmentInfo).SetParent(this);

            this.BuildPartialPropertyGroup();
        }

        public override void UpdateStateVarRectifier(InputRectificationContainer rectifier)
        {
            // The stimuli are generated from the battery's variables; the assessment's run condition doesn't apply.
            AssessmentInfo.ExtractVariables(rectifier);
        }

        public override bool CurrentValuesValid()
        {
            return AssessmentInfo != null;
        }

        public override bool GetShouldRun(GlobalRuntimeContext globalContext)
        {
            return true;
        }
    }
}
