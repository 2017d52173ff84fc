using RALNOFEN.Parameters;
using RALNOFEN.Scripting;
using Serialization;
using System.Collections.Generic;

namespace Stimuli
{
    /// <summary>
    /// A battery stage that runs a shared assessment: one saved apart by <see cref="AssessmentSerialization"/> and
    /// named here, so every battery naming it runs its current version.
    /// </summary>
    [PropertyChoiceTitle("Shared Assessment", "SharedAssessment")]
    [PropertyChoiceInfo("A Shared Auditory Assessment.")]
    [StringFieldDisplay("AssessmentName", "Assessment Name", "")]
    public class SharedAssessmentStageInfo : BatteryStageInfo
    {
        [DisplayInputField("AssessmentName")]
        public string AssessmentName { get; set; }

        public override string DisplayStageTypeText => "Shared Assessment";

        public override string DisplayText => "Shared: " + AssessmentName;

        public override string DisplayName => AssessmentName;

        public override bool IsTestable => true;

        public override bool IsVisualizable => true;

        public override bool UsesStandardEditor => false;

        public SharedAssessmentStageInfo()
        {

        }

        public SharedAssessmentStageInfo(string assessmentName)
        {
            AssessmentName = assessmentName;

            this.BuildPartialPropertyGroup();
        }

        /// <summary>The shared assessment this stage names, or null when none of that name is loaded.</summary>
        public AssessmentInfo GetAssessment()
        {
            if (string.IsNullOrEmpty(AssessmentName))
            {
                return null;
            }

            return AssessmentSerialization.GetSharedAssessment(AssessmentName);
        }

        public override void UpdateStateVarRectifier(InputRectificationContainer rectifier)
        {
            AssessmentInfo assessment = GetAssessment();
            if (assessment == null)
            {
                // Running it shows the missing assessment instead.
                return;
            }

            assessment.ExtractVariables(rectifier);
            assessment.StagePrecursor.UpdateStateVarRectifier(rectifier);
        }

        public override bool CurrentValuesValid()
        {
            return GetAssessment() != null;
        }

        public override void PopulateModuleTypes(ICollection<ModuleType> moduleTypes)
        {
            GetAssessment()?.PopulateModuleTypes(moduleTypes);
        }

        public override bool GetShouldRun(GlobalRuntimeContext globalContext)
        {
            AssessmentInfo assessment = GetAssessment();
            return assessment == null || assessment.StagePrecursor.GetShouldRun(globalContext);
        }
    }
}
