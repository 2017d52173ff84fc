/*
 * Holds the battery editor's input for adding a shared assessment: a name picked from a dropdown
 * filled by GetAssessmentsList, and whether to copy it as local. Its display and runtime members
 * throw NotSupportedException and its editor flags are false, so it carries input only.
 * CurrentValuesValid checks the name before GetAssessment loads it through
 * AssessmentSerialization.
 */
using RALNOFEN.Parameters;
using RALNOFEN.Scripting;
using Serialization;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Stimuli
{
    /// <summary>
    /// The battery editor's choice to add an existing shared assessment: BatteryCustomizationUI turns it into a
    /// <see cref="SharedAssessmentStageInfo"/>, or into a <see cref="LocalAssessmentStageInfo"/> holding a copy.
    /// </summary>
    [PropertyChoiceTitle("Add Shared Assessment", "", ChoiceRenderingModifier.Default)]
    [PropertyChoiceInfo("Add an existing Shared Auditory Assessment.")]
    [StringDropdownDisplay("AssessmentName", "Assessment", null, display: false, modifierMethodName: nameof(GetAssessmentsList))]
    [BoolDisplay("CopyAsLocal", "Copy As Local", false)]
    public class AddSharedAssessmentStageInfo : BatteryStageInfo
    {
        [DisplayInputField("AssessmentName")]
        public string AssessmentName { get; set; }

        [DisplayInputField("CopyAsLocal")]
        public bool CopyAsLocal { get; set; }

        /// <summary>
        /// These three text members throw, so no code may ask this choice for its display text.
        /// </summary>
        public override string DisplayStageTypeText => throw new NotSupportedException();
        public override string DisplayText => throw new NotSupportedException();
        public override string DisplayName => throw new NotSupportedException();
        public override bool IsTestable => false;
        public override bool IsVisualizable => false;
        public override bool UsesStandardEditor => false;

        public static List<string> GetAssessmentsList()
        {
            // The sort uses an ordinal, case-insensitive comparer, so "alpha" comes before "Beta"
            // whatever their case; the dropdown shows names in this order.
            return AssessmentSerialization.GetSharedAssessmentNames().OrderBy(x => x, StringComparer.OrdinalIgnoreCase).ToList();
        }

        public AssessmentInfo GetAssessment()
        {
            return AssessmentSerialization.GetSharedAssessment(AssessmentName);
        }

        public override bool CurrentValuesValid()
        {
            // A null or empty name fails before AssessmentSerialization is asked; any other name
            // must also pass HasAssessment.
            return !string.IsNullOrEmpty(AssessmentName) && AssessmentSerialization.HasAssessment(AssessmentName);
        }

        public override bool GetShouldRun(GlobalRuntimeContext globalContext)
        {
            throw new NotSupportedException();
        }

        public override void UpdateStateVarRectifier(InputRectificationContainer rectifier)
        {
            throw new NotSupportedException();
        }
    }
}
