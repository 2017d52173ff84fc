/*
 * Describes a request to add a new Pod stage and holds only a name and the stage type chosen from
 * a dropdown. It is not runnable: it is never testable or visualizable, skips the standard editor
 * and always reports valid values. Its display text and runtime members throw
 * NotSupportedException.
 */
namespace Stimuli.Pod
{
    using System;
    using System.Collections.Generic;

    using RALNOFEN.Parameters;
    using RALNOFEN.Scripting;

    /// <summary>
    /// Controlled option for the <see cref="CreateNewPodStageInfo"/> type <see cref="PropertyGroup"/>.
    /// </summary>
    [PropertyChoiceTitle("New Pod Stage")]
    [PropertyChoiceInfo("Add a new Pod stage.")]
    [StringFieldDisplay("StageName", "Stage Name", emptyFieldValue: "")]
    [EnumDropdownDisplay("PodStage", "Pod Stage Type", (int) PodStage.Initialize, "GetPodStageList")]
    public class CreateNewPodStageInfo : BatteryStageInfo
    {
        [DisplayInputField("StageName")]
        public string StageName { get; set; }

        [DisplayInputField("PodStage")]
        public PodStage PodStage { get; set; }

        #region Display Options

        /// <summary>
        /// The PodStage dropdown attribute refers to this method by name. Labels come from
        /// ToDisplayName, so they match the text PodStageExtensions produces.
        /// </summary>
        public static List<ValueNamePair> GetPodStageList()
        {
            return new List<ValueNamePair>
            {
                new ValueNamePair((int) PodStage.Initialize, PodStage.Initialize.ToDisplayName()),
                new ValueNamePair((int) PodStage.YesNo, PodStage.YesNo.ToDisplayName()),
                new ValueNamePair((int) PodStage.OpenInterval, PodStage.OpenInterval.ToDisplayName()),
                new ValueNamePair((int) PodStage.CustomSelection, PodStage.CustomSelection.ToDisplayName()),
            };
        }

        #endregion Display Options

        #region ProtocolStageInfo Members

        /// <summary>
        /// These members throw NotSupportedException, so code that lists or runs stages must not
        /// reach them for this type.
        /// </summary>
        public override string DisplayStageTypeText => throw new NotSupportedException();

        public override string DisplayText => throw new NotSupportedException();

        public override string DisplayName => throw new NotSupportedException();

        public override bool IsTestable => false;

        public override bool IsVisualizable => false;

        public override bool UsesStandardEditor => false;

        /// <summary>
        /// With only a name and an enum to hold, no combination of values is treated as invalid.
        /// </summary>
        public override bool CurrentValuesValid()
        {
            return true;
        }

        public override bool GetShouldRun(GlobalRuntimeContext globalContext)
        {
            throw new NotSupportedException();
        }

        public override void UpdateStateVarRectifier(InputRectificationContainer rectifier)
        {
            throw new NotSupportedException();
        }

        #endregion ProtocolStageInfo Members
    }
}
