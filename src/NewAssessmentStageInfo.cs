/*
 * Collects the name and the local flag for a new auditory assessment. It is never testable or
 * visualizable and does not use the standard editor, and its display texts, run check and
 * rectifier hook all throw NotSupportedException.
 */
using RALNOFEN.Parameters;
using RALNOFEN.Scripting;
using JetBrains.Annotations;
using System;
using UnityEngine;

namespace Stimuli
{
    [PropertyChoiceTitle("New Auditory Assessment", "", ChoiceRenderingModifier.Default)]
    [PropertyChoiceInfo("Add a new Auditory Assessment.")]
    [StringFieldDisplay("AssessmentName", "Assessment Name", "")]
    [BoolDisplay("AddAsLocal", "Add As Local", true)]
    public class NewAssessmentStageInfo : BatteryStageInfo {
		[DisplayInputField("AssessmentName")]
		public string AssessmentName { get; set; }
		[DisplayInputField("AddAsLocal")]
		public bool AddAsLocal { get; set; }

		public override string DisplayStageTypeText => throw new NotSupportedException();
		public override string DisplayText => throw new NotSupportedException();
		public override string DisplayName => throw new NotSupportedException();
		public override bool IsTestable => false;
		public override bool IsVisualizable => false;
		public override bool UsesStandardEditor => false;

		/// <summary>
		/// The name must be non-empty. When AddAsLocal is false, the name also must not match an
		/// assessment that serialization already holds; an existing name with AddAsLocal true still
		/// passes.
		/// </summary>
		public override bool CurrentValuesValid() {
            if (string.IsNullOrEmpty(AssessmentName)) return false;
            if (!AddAsLocal && Serialization.AssessmentSerialization.HasAssessment(AssessmentName)) {
                return false;
            }
            return true;
        }

        public override bool GetShouldRun(RALNOFEN.Scripting.GlobalRuntimeContext globalContext) {
            throw new NotSupportedException();
        }

        public override void UpdateStateVarRectifier(InputRectificationContainer rectifier)
        {
			throw new System.NotSupportedException();
        }
    }
}
