/*
 * Hands every decision of the binary-outcome run to a script. The script's Initialize runs when
 * the run starts and its SubmitTrialResult after each outcome; after each of these, the parameters
 * move to the step its GetStep returns. IsDone and the threshold step come straight from the
 * script's functions. Initialize(GlobalRuntimeContext) prepares the script against the battery's
 * variables; if it was never called, or ScriptText has changed since, the next script call
 * reparses and prepares against an empty context.
 */
using LightJson;
using RALNOFEN.Scripting;

namespace RALNOFEN.Parameters.Algorithms.Scripted
{
    /// <summary>
    /// A binary-outcome algorithm whose rule is a script: the script keeps its own state, takes each outcome and
    /// says the step of the controlled parameters, when the run is done and the threshold step.
    /// </summary>
    [PropertyChoiceTitle("Scripted", "Scripted")]
    [PropertyChoiceInfo("Steps the controlled parameters by a script.")]
    [ScriptFieldDisplay("Script", "Script", DEFAULT_SCRIPT)]
    public class ScriptedAlgorithm : BinaryOutcomeAlgorithm, IBescriptedPropertyGroup
    {
        /// <summary>
        /// The default is a 2-down 1-up staircase floored at step 0, whose threshold is the mean
        /// step at reversals, recorded before the move: correct, correct takes step 0 to 1; a wrong
        /// answer then reverses the direction, adds 1 to the sum and goes back to 0, so one
        /// reversal gives a threshold of 1.0.
        /// </summary>
        private const string DEFAULT_SCRIPT =
            "//Step 0 is each controlled parameter's base value; a higher step moves it further.\n" +
            "//This is a 2-down 1-up staircase that ends after 8 reversals or 60 trials.\n" +
            "int step = 0;\n" +
            "int trials = 0;\n" +
            "int correctRun = 0;\n" +
            "int direction = 0;\n" +
            "int reversals = 0;\n" +
            "double reversalSum = 0;\n" +
            "\n" +
            "void Initialize()\n" +
            "{\n" +
            "    step = 0;\n" +
            "    trials = 0;\n" +
            "    correctRun = 0;\n" +
            "    direction = 0;\n" +
            "    reversals = 0;\n" +
            "    reversalSum = 0;\n" +
            "}\n" +
            "\n" +
            "void SubmitTrialResult(bool correct)\n" +
            "{\n" +
            "    trials++;\n" +
            "    int move = 0;\n" +
            "    if (correct)\n" +
            "    {\n" +
            "        correctRun++;\n" +
            "        if (correctRun >= 2)\n" +
            "        {\n" +
            "            move = 1;\n" +
            "            correctRun = 0;\n" +
            "        }\n" +
            "    }\n" +
            "    else\n" +
            "    {\n" +
            "        correctRun = 0;\n" +
            "        move = -1;\n" +
            "    }\n" +
            "\n" +
            "    if (move != 0)\n" +
            "    {\n" +
            "        if (direction != 0 && move != direction)\n" +
            "        {\n" +
            "            reversals++;\n" +
            "            reversalSum += step;\n" +
            "        }\n" +
            "        direction = move;\n" +
            "        step = Max(step + move, 0);\n" +
            "    }\n" +
            "}\n" +
            "\n" +
            "int GetStep()\n" +
            "{\n" +
            "    return step;\n" +
            "}\n" +
            "\n" +
            "bool IsDone()\n" +
            "{\n" +
            "    return reversals >= 8 || trials >= 60;\n" +
            "}\n" +
            "\n" +
            "double GetThresholdStep()\n" +
            "{\n" +
            "    if (reversals == 0)\n" +
            "    {\n" +
            "        return step;\n" +
            "    }\n" +
            "    return reversalSum / reversals;\n" +
            "}";

        /// <summary>
        /// These signatures are handed to the parser; here GetStep and GetThresholdStep take no
        /// arguments, since one step drives every linked parameter.
        /// </summary>
        private readonly AlgorithmScript script = new AlgorithmScript(
            new FunctionSignature("Initialize", typeof(void)),
            new FunctionSignature("SubmitTrialResult", typeof(void), typeof(bool)),
            new FunctionSignature("GetStep", typeof(int)),
            new FunctionSignature("IsDone", typeof(bool)),
            new FunctionSignature("GetThresholdStep", typeof(double)));

        /// <summary>
        /// The script's last requested step, kept for the trial log even when the move stopped
        /// short of it.
        /// </summary>
        private int requestedStep;

        [DisplayInputField("Script")]
        public string ScriptText { get; set; }

        public int InitPriority => 0;

        public void Initialize(GlobalRuntimeContext globalContext)
        {
            // Reparses only when the text has changed since the last parse, but builds a new
            // runtime context from the given global context on every call.
            script.Prepare(ScriptText, globalContext);
        }

        public override bool IsDone()
        {
            return script.Call<bool>(ScriptText, "IsDone");
        }

        protected override void OnInitialize()
        {
            script.Call(ScriptText, "Initialize");
            // The parameters move to the script's first step only after its Initialize has reset
            // the script's state.
            MoveToScriptStep();
        }

        protected override void OnTrialResult(bool correct)
        {
            script.Call(ScriptText, "SubmitTrialResult", correct);
            // The step is read after the outcome is submitted, so the next trial uses the step
            // that this outcome produced.
            MoveToScriptStep();
        }

        protected override double GetThresholdStep()
        {
            return script.Call<double>(ScriptText, "GetThresholdStep");
        }

        protected override void AddTrialMetaData(JsonObject metaData)
        {
            // The step the script asked for; CurrentStep differs when a parameter's bounds stopped the move.
            metaData.Add("ScriptStep", requestedStep);
        }

        private void MoveToScriptStep()
        {
            requestedStep = script.Call<int>(ScriptText, "GetStep");
            MoveTo(requestedStep);
        }
    }
}
