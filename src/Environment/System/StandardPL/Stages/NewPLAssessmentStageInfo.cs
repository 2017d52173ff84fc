/*
 * A stage that only collects a name for a new PL assessment through one input field. It can be
 * validated but not displayed, run or used for variable rectification; each of those members
 * throws NotSupportedException.
 */
using System;
using RALNOFEN.Parameters;
using RALNOFEN.Scripting;

namespace Stimuli.PL
{
    [PropertyChoiceInfo("Add a new PL Assessment.")]
    [StringFieldDisplay("AssessmentName", "Assessment Name", "")]
    [PropertyChoiceTitle("New PL Assessment", "", ChoiceRenderingModifier.None)]
    public class NewPLAssessmentStageInfo : BatteryStageInfo
    {
        #region Parameters

        /// <summary>
        /// The key matches the StringFieldDisplay attribute on the class, which supplies the
        /// field's label.
        /// </summary>
        [DisplayInputField("AssessmentName")]
        public string AssessmentName { get; set; }

        #endregion

        #region Properties
        public override string DisplayStageTypeText => throw new NotSupportedException();
        public override string DisplayText => throw new NotSupportedException();
        public override string DisplayName => throw new NotSupportedException();
        public override bool IsTestable => false;

        public override bool IsVisualizable => false;

        public override bool UsesStandardEditor => false;

        #endregion

        #region Functions

        /// <summary>
        /// Null or empty names are rejected; a name made only of spaces passes.
        /// </summary>
        public override bool CurrentValuesValid()
        {
            if (string.IsNullOrEmpty(AssessmentName))
                return false;
            return true;
        }

        public override bool GetShouldRun(GlobalRuntimeContext globalContext) => throw new NotSupportedException();

        public override void UpdateStateVarRectifier(InputRectificationContainer rectifier) => throw new NotSupportedException();
        #endregion
    }
}
