/*
 * Runs a script that keeps a separate step for each of ParameterCount parameters, numbered from 0,
 * and moves the linked templates to those steps. Each template follows the parameter given by its
 * ControllerParameter. After the script's Initialize, and after each accepted outcome,
 * MoveToScriptSteps asks GetStep for every index, moves that index's templates and records the
 * step reached in currentSteps. When outputs are gathered, each template is finalized at the
 * script's GetThresholdStep for its index. Initialize(GlobalRuntimeContext) prepares the script
 * against the battery's variables; otherwise the first script call prepares it against an empty
 * context.
 */
using System.Collections.Generic;
using System.Linq;
using LightJson;
using RALNOFEN.Scripting;

namespace RALNOFEN.Parameters.Algorithms.Scripted
{
    /// <summary>
    /// A binary-outcome algorithm whose script steps several parameters apart: each is a source of its own
    /// (a template picks it by its Controller Parameter index) with its own step and threshold step.
    /// </summary>
    [PropertyChoiceTitle("Multi-Parameter Scripted", "MultiParamScripted")]
    [PropertyChoiceInfo("Steps several controlled parameters apart by a script.")]
    [IntFieldDisplay("ParameterCount", "Parameter Count", 2, 1, 20, "parameters")]
    [ScriptFieldDisplay("Script", "Script", DEFAULT_SCRIPT)]
    public class MultiParamScriptedAlgorithm : CommonPropertyGroup, IBinaryOutcomeAlgorithm, IControlSource, IBescriptedPropertyGroup
    {
        private const string DEFAULT_SCRIPT =
            "//Each parameter (0, 1, ...) has its own step; step 0 is the parameter's base value.\n" +
            "//This one makes parameter 0 harder after a correct answer and parameter 1 easier after a wrong one.\n" +
            "int step0 = 0;\n" +
            "int step1 = 0;\n" +
            "int trials = 0;\n" +
            "\n" +
            "void Initialize()\n" +
            "{\n" +
            "    step0 = 0;\n" +
            "    step1 = 0;\n" +
            "    trials = 0;\n" +
            "}\n" +
            "\n" +
            "void SubmitTrialResult(bool correct)\n" +
            "{\n" +
            "    trials++;\n" +
            "    if (correct)\n" +
            "    {\n" +
            "        step0++;\n" +
            "    }\n" +
            "    else\n" +
            "    {\n" +
            "        step1 = Max(step1 - 1, 0);\n" +
            "    }\n" +
            "}\n" +
            "\n" +
            "int GetStep(int parameter)\n" +
            "{\n" +
            "    if (parameter == 0)\n" +
            "    {\n" +
            "        return step0;\n" +
            "    }\n" +
            "    return step1;\n" +
            "}\n" +
            "\n" +
            "bool IsDone()\n" +
            "{\n" +
            "    return trials >= 40;\n" +
            "}\n" +
            "\n" +
            "double GetThresholdStep(int parameter)\n" +
            "{\n" +
            "    return GetStep(parameter);\n" +
            "}";

        /// <summary>
        /// These signatures are handed to the parser; GetStep and GetThresholdStep take the
        /// parameter index, unlike the single-parameter scripted algorithm's.
        /// </summary>
        private readonly AlgorithmScript script = new AlgorithmScript(
            new FunctionSignature("Initialize", typeof(void)),
            new FunctionSignature("SubmitTrialResult", typeof(void), typeof(bool)),
            new FunctionSignature("GetStep", typeof(int), typeof(int)),
            new FunctionSignature("IsDone", typeof(bool)),
            new FunctionSignature("GetThresholdStep", typeof(double), typeof(int)));

        private readonly List<ControlledParameterTemplate> templates = new List<ControlledParameterTemplate>();
        /// <summary>
        /// Holds the step each parameter index actually reached, which can differ from what the
        /// script asked for; an index with no entry counts as step 0.
        /// </summary>
        private readonly Dictionary<int, int> currentSteps = new Dictionary<int, int>();
        /// <summary>
        /// Counts only outcomes accepted before the script reports done, and is used only in the
        /// trial log, since the script keeps its own count.
        /// </summary>
        private int trialsCompleted;

        [DisplayInputField("ParameterCount")]
        public int ParameterCount { get; set; }

        [DisplayInputField("Script")]
        public string ScriptText { get; set; }

        public int InitPriority => 0;

        public void Initialize(GlobalRuntimeContext globalContext)
        {
            script.Prepare(ScriptText, globalContext);
        }

        public void Initialize(double guessRate)
        {
            trialsCompleted = 0;
            // Dropping templates and steps starts the run with no links and every parameter at
            // step 0; templates registered afterward are stepped to the current step as they
            // arrive.
            templates.Clear();
            currentSteps.Clear();
            script.Call(ScriptText, "Initialize");
            // With no templates linked yet, each parameter's step is recorded as the script's
            // target, because All on an empty list is true.
            MoveToScriptSteps();
        }

        public bool IsDone()
        {
            return script.Call<bool>(ScriptText, "IsDone");
        }

        public void SubmitTrialResult(bool correct)
        {
            // An outcome arriving after the script reports done is neither counted nor passed to
            // the script, so the script's state stays as it was at the end.
            if (IsDone())
            {
                return;
            }

            trialsCompleted++;
            script.Call(ScriptText, "SubmitTrialResult", correct);
            MoveToScriptSteps();
        }

        public JsonObject GetTrialMetaData()
        {
            var steps = new JsonArray();
            // Lists the steps reached, not the ones requested: parameter 1 with a target of 3
            // whose bounds stopped it at 2 logs 2.
            for (int parameter = 0; parameter < ParameterCount; parameter++)
            {
                steps.Add(GetCurrentStep(parameter));
            }

            return new JsonObject
            {
                { "Trial", trialsCompleted },
                { "Steps", steps }
            };
        }

        public ControlledParameterTemplate BuildTemplate(IControlled controlledParameter)
        {
            return new StepTemplate(controlledParameter);
        }

        int IControlSource.GetSourceCount()
        {
            return ParameterCount;
        }

        string IControlSource.GetSourcePathDisplayName(int index)
        {
            return $"Parameter {index}";
        }

        void IControlSource.RegisterControlledParameters(IEnumerable<ControlledParameterTemplate> controlledParameters)
        {
            foreach (ControlledParameterTemplate template in controlledParameters)
            {
                // A template already linked is skipped, so registering the same set again neither
                // duplicates it nor moves it.
                if (templates.Contains(template))
                {
                    continue;
                }

                templates.Add(template);
                // A new template joins at its parameter's current step if it can reach it,
                // otherwise it stays where it is; an index outside 0 to ParameterCount-1 reads
                // step 0, and MoveToScriptSteps never moves it.
                int step = GetCurrentStep(template.ControllerParameter);
                if (template.CouldStepTo(step))
                {
                    template.StepTo(step);
                }
            }
        }

        void IControlSource.CleanupLinks()
        {
            templates.Clear();
        }

        void IControlSource.PopulateScriptContext(GlobalRuntimeContext scriptContext)
        {
            foreach (ControlledParameterTemplate template in templates)
            {
                // The script is called once per template, so templates sharing an index each get
                // that index's threshold step from a separate call.
                template.FinalizeParameters(script.Call<double>(ScriptText, "GetThresholdStep", template.ControllerParameter));
                template.PopulateScriptContextOutputs(scriptContext);
            }
        }

        private int GetCurrentStep(int parameter)
        {
            return currentSteps.TryGetValue(parameter, out int step) ? step : 0;
        }

        /// <summary>
        /// Moves each parameter's templates to the step the script gives, or as far toward it as all of them can go.
        /// </summary>
        private void MoveToScriptSteps()
        {
            for (int parameter = 0; parameter < ParameterCount; parameter++)
            {
                int target = script.Call<int>(ScriptText, "GetStep", parameter);
                int current = GetCurrentStep(parameter);
                var linked = templates.Where(x => x.ControllerParameter == parameter).ToList();
                // The search runs from the target back toward the current step and excludes the
                // current step itself; when the target equals the current step, the loop body
                // never runs and nothing moves.
                int direction = target > current ? 1 : -1;

                for (int step = target; step != current; step -= direction)
                {
                    // The first step that every linked template can reach wins: from step 0 with a
                    // target of 3 and templates that stop at 2, steps 3 and then 2 are tried and 2
                    // is taken; if none fits, the templates and currentSteps stay unchanged.
                    if (linked.All(x => x.CouldStepTo(step)))
                    {
                        foreach (ControlledParameterTemplate template in linked)
                        {
                            template.StepTo(step);
                        }

                        currentSteps[parameter] = step;
                        break;
                    }
                }
            }
        }
    }
}
