/*
 * Three interchangeable rules decide whether a battery stage runs, each implementing
 * IStagePrecursor explicitly so its members are reached only through the interface. None always
 * runs, the boolean rule returns its RunStage flag, and the string rule compares two values. The
 * last two initialize their parameters from the runtime context before reading them, and pass
 * their variables to the rectifier.
 */
using RALNOFEN.Parameters;
using RALNOFEN.Scripting;

namespace Stimuli
{
    [PropertyChoiceTitle("None", "")]
    public class NoStagePrecursor : CommonPropertyGroup, IStagePrecursor
    {
        bool IStagePrecursor.GetShouldRun(GlobalRuntimeContext globalContext)
        {
            return true;
        }

        bool IStagePrecursor.CurrentValuesValid()
        {
            return true;
        }

        void IStagePrecursor.UpdateStateVarRectifier(InputRectificationContainer rectifier)
        {
        }
    }

    [PropertyChoiceTitle("Boolean Conditional", "")]
    [BoolDisplay("RunStage", "Run Stage", true)]
    public class BooleanConditionalStagePrecursor : CommonPropertyGroup, IStagePrecursor
    {
        [DisplayInputField("RunStage")]
        public bool RunStage { get; set; }

        [DisplayInputFieldKey("RunStage")]
        public string RunStageKey { get; set; }

        bool IStagePrecursor.GetShouldRun(GlobalRuntimeContext globalContext)
        {
            // Parameters are initialized from globalContext on every call, before RunStage is
            // read.
            this.InitializeParameters(globalContext);
            return RunStage;
        }

        bool IStagePrecursor.CurrentValuesValid()
        {
            return true;
        }

        void IStagePrecursor.UpdateStateVarRectifier(InputRectificationContainer rectifier)
        {
            this.ExtractVariables(rectifier);
        }
    }

    [PropertyChoiceTitle("String Comparison", "")]
    [StringFieldDisplay("ValueA", "Value A", "")]
    [StringFieldDisplay("ValueB", "Value B", "")]
    [BoolDisplay("RunOnEquality", "Run On Equality?", true)]
    public class StringComparisonStagePrecursor : CommonPropertyGroup, IStagePrecursor
    {
        [DisplayInputField("ValueA")]
        public string ValueA { get; set; }

        [DisplayInputFieldKey("ValueA")]
        public string ValueAKey { get; set; }

        [DisplayInputField("ValueB")]
        public string ValueB { get; set; }

        [DisplayInputFieldKey("ValueB")]
        public string ValueBKey { get; set; }

        [DisplayInputField("RunOnEquality")]
        public bool RunOnEquality { get; set; }

        [DisplayInputFieldKey("RunOnEquality")]
        public string RunOnEqualityKey { get; set; }

        bool IStagePrecursor.GetShouldRun(GlobalRuntimeContext globalContext)
        {
            this.InitializeParameters(globalContext);
            // The stage runs when the equality result matches RunOnEquality. With ValueA "x",
            // ValueB "x" and RunOnEquality true the result is true; with ValueB "y" it is false,
            // and setting RunOnEquality to false flips both results. String == is an ordinal,
            // case-sensitive value comparison, and two nulls count as equal.
            return (ValueA == ValueB) == RunOnEquality;
        }

        bool IStagePrecursor.CurrentValuesValid()
        {
            return true;
        }

        void IStagePrecursor.UpdateStateVarRectifier(InputRectificationContainer rectifier)
        {
            this.ExtractVariables(rectifier);
        }
    }
}
