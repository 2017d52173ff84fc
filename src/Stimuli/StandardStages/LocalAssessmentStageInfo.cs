/*
 * Wraps an AssessmentInfo as a battery stage and forwards most work to it. Display name, module
 * types, variable extraction and the run decision all come from the wrapped assessment or its
 * precursor. Both non-default constructors make this stage the assessment's parent before
 * BuildPartialPropertyGroup. The stage uses its own editor rather than the standard one and does
 * not support value validation.
 */
using RALNOFEN.Parameters;
using RALNOFEN.Scripting;
using RALNOFEN.UI.Dialogs;
using RALNOFEN.UI.Panels;
using System;
using System.Collections.Generic;

namespace Stimuli
{
    [PropertyChoiceTitle("Local Assessment", "LocalAssessment")]
    [PropertyChoiceInfo("A Local Auditory Assessment.")]
    public class LocalAssessmentStageInfo : BatteryStageInfo
    {
        [AppendSelection(typeof(AssessmentInfo))]
        public AssessmentInfo AssessmentInfo { get; set; }

        public override string DisplayStageTypeText => "Local Assessment";

        /// <summary>
        /// Prefixes the assessment name; an assessment named "Tones" is listed as "Local: Tones".
        /// </summary>
        public override string DisplayText => "Local: " + AssessmentInfo.Name;

        public override string DisplayName => AssessmentInfo.Name;

        public override bool IsTestable => true;

        public override bool IsVisualizable => true;

        public override bool UsesStandardEditor => false;

        public LocalAssessmentStageInfo()
        {

        }

        public LocalAssessmentStageInfo(string name)
        {
            // Creates a new assessment holding only the given name.
            AssessmentInfo = new AssessmentInfo()
            {
                Name = name
            };

            ((IPropertyGroup)AssessmentInfo).SetParent(this);

            this.BuildPartialPropertyGroup();
        }

        public LocalAssessmentStageInfo(AssessmentInfo assessmentInfo)
        {
            AssessmentInfo = assessmentInfo;
            ((IPropertyGroup)AssessmentInfo).SetParent(this);

            this.BuildPartialPropertyGroup();
        }


        public override void UpdateStateVarRectifier(InputRectificationContainer rectifier)
        {
            // The assessment's own variables are processed before its precursor's.
            AssessmentInfo.ExtractVariables(rectifier);
            AssessmentInfo.StagePrecursor.UpdateStateVarRectifier(rectifier);
        }

        public override bool CurrentValuesValid()
        {
            // Any caller asking this stage to validate its values gets NotSupportedException.
            throw new NotSupportedException();
        }

        public override void PopulateModuleTypes(ICollection<ModuleType> moduleTypes)
        {
            AssessmentInfo.PopulateModuleTypes(moduleTypes);
        }

        public override bool GetShouldRun(GlobalRuntimeContext globalContext)
        {
            // The run decision comes entirely from the wrapped assessment's precursor.
            return AssessmentInfo.StagePrecursor.GetShouldRun(globalContext);
        }
    }
}
