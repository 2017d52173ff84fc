/*
 * A battery stage that wraps one PLAssessmentInfo and forwards work to it. Its display text uses
 * the assessment's name, and variable extraction and the should-run decision go to the assessment
 * and its StagePrecursor. Both populating constructors initialize properties, attach the
 * assessment with SetParent, then build the partial property group, in that order.
 */
using System;
using System.Collections.Generic;


using RALNOFEN.Parameters;
using RALNOFEN.Scripting;
using UnityEngine;

namespace Stimuli.PL
{
    [PropertyChoiceTitle("Local PL Assessment", "LocalPLAssessment")]
    [PropertyChoiceInfo("A Local Auditory Assessment.")]
    public class LocalPLAssessmentStageInfo : BatteryStageInfo
    {
        [AppendSelection(typeof(PLAssessmentInfo))]
        public PLAssessmentInfo PLAssessmentInfo { get; set; }

        public override string DisplayStageTypeText => "Local PL Assessment";
        /// <summary>
        /// These three read PLAssessmentInfo.Name, so the assessment must be set first; the
        /// parameterless constructor leaves it unset.
        /// </summary>
        public override string DisplayText => "Local PL: " + PLAssessmentInfo.Name;
        public override string DisplayName => PLAssessmentInfo.Name;

        public override bool IsTestable => true;

        public override bool IsVisualizable => false;

        public override bool UsesStandardEditor => false;

        public LocalPLAssessmentStageInfo() { }


        /// <summary>
        /// Creates a new assessment that carries only the given name.
        /// </summary>
        public LocalPLAssessmentStageInfo(string name)
        {
            this.InitializeProperties();
            PLAssessmentInfo = new PLAssessmentInfo()
            {
                Name = name
            };
            PLAssessmentInfo.SetParent(this);

            // Runs after SetParent, so the group is built with the assessment already attached.
            this.BuildPartialPropertyGroup();
        }

        public LocalPLAssessmentStageInfo(PLAssessmentInfo assessmentInfo)
        {
            this.InitializeProperties();
            PLAssessmentInfo = assessmentInfo;
            PLAssessmentInfo.SetParent(this);
            this.BuildPartialPropertyGroup();
        }

        public override void UpdateStateVarRectifier(InputRectificationContainer rectifier)
        {
            // The assessment's own variables go in before its StagePrecursor updates the same
            // rectifier.
            PLAssessmentInfo.ExtractVariables(rectifier);
            PLAssessmentInfo.StagePrecursor.UpdateStateVarRectifier(rectifier);
        }

        /// <summary>
        /// Validity is not checked at this level, and calling this throws.
        /// </summary>
        public override bool CurrentValuesValid() => throw new NotSupportedException();
        public override void PopulateModuleTypes(ICollection<ModuleType> moduleTypes) {}
        public override bool GetShouldRun(GlobalRuntimeContext globalContext) => PLAssessmentInfo.StagePrecursor.GetShouldRun(globalContext);
    }
}
