/*
 * Describes the battery stage that initializes the Pod stimulus device. It has fixed display
 * strings and no values of its own, so it is always valid and always runs, and it is never
 * testable or visualizable.
 */
using RALNOFEN.Mathematics;
using RALNOFEN.Parameters;
using RALNOFEN.Scripting;

namespace Stimuli.Pod {
    /// <summary>
    /// StageInfo class for the pod initialization stage.
    /// </summary>
    [PropertyChoiceTitle("Pod Initialization", "", ChoiceRenderingModifier.None)]
    [PropertyChoiceInfo("Initialize the Pod stimulus delivery device.")]
    public class PodInitializationStageInfo : BatteryStageInfo {

        public override string DisplayStageTypeText => "Pod Initialization";

        public override string DisplayText => "Pod Initialization";

        public override string DisplayName => "Pod Initialization";

        public override bool IsTestable => false;

        public override bool IsVisualizable => false;

        public override bool UsesStandardEditor => false;

        public override bool CurrentValuesValid() => true;

        /// <summary>
        /// Ignores the context and always returns true, so no runtime condition can skip this
        /// stage.
        /// </summary>
        public override bool GetShouldRun(GlobalRuntimeContext globalContext) => true;

        /// <summary>
        /// The body is empty because this class declares no inputs of its own to rectify.
        /// </summary>
        public override void UpdateStateVarRectifier(InputRectificationContainer rectifier) {
        }
    }
}
