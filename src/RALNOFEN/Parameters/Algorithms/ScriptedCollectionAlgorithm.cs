/*
 * Collects numeric responses through a script, which keeps them in its own state. Initialize
 * clears the links and runs the script's Initialize; each response goes to the script's
 * SubmitTrialResult until the script's IsDone is true; and the script's GetOutputStepValue serves
 * as both the output and the threshold step. The script is prepared against the battery's
 * variables, or against an empty context on the first call if it was not prepared first.
 */
using RALNOFEN.Parameters.Algorithms.Scripted;
using RALNOFEN.Scripting;

namespace RALNOFEN.Parameters.Algorithms
{
    /// <summary>
    /// A response-collection algorithm whose rule is a script: the script takes each response, says when enough
    /// are collected and the value they settle on.
    /// </summary>
    [PropertyChoiceTitle("Scripted Collection", "ScriptedCollection")]
    [PropertyChoiceInfo("Collects responses and computes their value by a script.")]
    [ScriptFieldDisplay("Script", "Script", DEFAULT_SCRIPT)]
    public class ScriptedCollectionAlgorithm : ControlSourceAlgorithm, IResponseCollectionAlgorithm, IBescriptedPropertyGroup
    {
        /// <summary>
        /// The default averages five responses: 2, 3, 3, 4 and 8 sum to 20 and give 4.0; before any
        /// response it returns 0 instead of dividing by zero.
        /// </summary>
        private const string DEFAULT_SCRIPT =
            "//Collects 5 responses and gives back their mean.\n" +
            "int count = 0;\n" +
            "double sum = 0;\n" +
            "\n" +
            "void Initialize()\n" +
            "{\n" +
            "    count = 0;\n" +
            "    sum = 0;\n" +
            "}\n" +
            "\n" +
            "void SubmitTrialResult(int response)\n" +
            "{\n" +
            "    count++;\n" +
            "    sum += response;\n" +
            "}\n" +
            "\n" +
            "bool IsDone()\n" +
            "{\n" +
            "    return count >= 5;\n" +
            "}\n" +
            "\n" +
            "double GetOutputStepValue()\n" +
            "{\n" +
            "    if (count == 0)\n" +
            "    {\n" +
            "        return 0;\n" +
            "    }\n" +
            "    return sum / count;\n" +
            "}";

        private readonly AlgorithmScript script = new AlgorithmScript(
            new FunctionSignature("Initialize", typeof(void)),
            new FunctionSignature("SubmitTrialResult", typeof(void), typeof(int)),
            new FunctionSignature("IsDone", typeof(bool)),
            new FunctionSignature("GetOutputStepValue", typeof(double)));

        [DisplayInputField("Script")]
        public string ScriptText { get; set; }

        public int InitPriority => 0;

        public void Initialize(GlobalRuntimeContext globalContext)
        {
            script.Prepare(ScriptText, globalContext);
        }

        public void Initialize()
        {
            ResetLinks();
            script.Call(ScriptText, "Initialize");
        }

        public void SubmitTrialResult(int response)
        {
            // The script's own IsDone guards every submission, so once the script reports done it
            // never receives later responses.
            if (!IsDone())
            {
                script.Call(ScriptText, "SubmitTrialResult", response);
            }
        }

        public override bool IsDone()
        {
            return script.Call<bool>(ScriptText, "IsDone");
        }

        public double GetOutputStepValue()
        {
            return script.Call<double>(ScriptText, "GetOutputStepValue");
        }

        protected override double GetThresholdStep()
        {
            // The linked parameters end at the script's output value, as they do for the
            // collectors that store their responses in ResponseCollectionAlgorithm.
            return GetOutputStepValue();
        }
    }
}
