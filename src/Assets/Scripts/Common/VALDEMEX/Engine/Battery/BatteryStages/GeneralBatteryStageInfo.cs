/*
 * Base for the battery stages: it adds an editable StageLabel and a selectable StagePrecursor.
 * Validation, should-run decisions and rectifier updates are forwarded to that precursor.
 */
using RALNOFEN.Parameters;
using RALNOFEN.Scripting;

namespace Stimuli
{
    public abstract class GeneralBatteryStageInfo : BatteryStageInfo
    {
        [DisplayInputField("StageLabel")]
        public string StageLabel { get; set; }

        /// <summary>
        /// One of four precursor types is picked here; it must be non-null when the methods below
        /// run, because each calls it directly.
        /// </summary>
        [AppendSelection(typeof(NoStagePrecursor),
            typeof(BooleanConditionalStagePrecursor),
            typeof(StringComparisonStagePrecursor),
            typeof(ScriptConditionalStagePrecursor))]
        [OverrideDefaultOrdering(2000)]
        [KeySearchTerminator]
        public IStagePrecursor StagePrecursor { get; set; }

        public override bool IsTestable => true;
        public override bool IsVisualizable => false;
        public override bool UsesStandardEditor => true;

        public override void UpdateStateVarRectifier(InputRectificationContainer rectifier)
        {
            // This stage's own variables are extracted first, then the precursor adds its own.
            this.ExtractVariables(rectifier);

            StagePrecursor.UpdateStateVarRectifier(rectifier);
        }

        public override bool CurrentValuesValid()
        {
            return StagePrecursor.CurrentValuesValid();
        }

        public override bool GetShouldRun(GlobalRuntimeContext globalContext)
        {
            return StagePrecursor.GetShouldRun(globalContext);
        }
    }
}
