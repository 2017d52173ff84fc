/*
 * Tests the script language and the objects that use it. The script stage, the conditional
 * precursor and the sub-battery signature each have a default script that parses and runs. A
 * `global` declaration shares a variable through a GlobalRuntimeContext, and an `extern`
 * declaration depends on one, with the rectifier reporting both with their types. Arithmetic and
 * control flow are checked, along with parse errors by line and column, runtime faults, and the
 * two scripted algorithms. The ScriptStage and Condition helpers build initialized objects, and
 * passing null keeps the default script text. RunCondition prepares a script against a context and
 * then calls one function in it.
 */
using System.Linq;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms;
using RALNOFEN.Parameters.Algorithms.Scripted;
using RALNOFEN.Scripting;
using Stimuli;
using Xunit;

namespace Program.Tests
{
    public class ScriptingTests
    {
        /// <summary>
        /// A null text keeps the script that InitializeProperties put in place.
        /// </summary>
        private static ScriptStageInfo ScriptStage(string text)
        {
            var stage = new ScriptStageInfo();
            stage.InitializeProperties();
            if (text != null)
            {
                stage.ScriptText = text;
            }
            return stage;
        }

        /// <summary>
        /// Runs a rectifier pass on a fresh container before returning, and the tests then call
        /// CurrentValuesValid or GetShouldRun on the result.
        /// </summary>
        private static IStagePrecursor Condition(string text)
        {
            var condition = new ScriptConditionalStagePrecursor();
            condition.InitializeProperties();
            if (text != null)
            {
                condition.ScriptText = text;
            }
            IStagePrecursor precursor = condition;
            precursor.UpdateStateVarRectifier(new InputRectificationContainer());
            return precursor;
        }

        // ConditionalSubBatteryStageInfo parses and runs its script with this signature (its file is not built yet,
        // so the tests call the parser as it does).
        private static readonly FunctionSignature[] SubBatterySignature = { new FunctionSignature("RunBattery", typeof(bool)) };

        private static bool RunCondition(Script script, GlobalRuntimeContext context, string function)
        {
            // PrepareScript is run against the context on every call, and the looped test calls
            // this repeatedly with one context.
            return script.ExecuteFunction<bool>(function, script.PrepareScript(context));
        }

        public class DefaultScripts
        {
            [Fact]
            public void ScriptStageDefaultParsesAndRuns()
            {
                var stage = ScriptStage(null);
                Assert.Contains("void Run()", stage.ScriptText);

                stage.UpdateStateVarRectifier(new InputRectificationContainer());
                var context = new GlobalRuntimeContext();
                stage.Execute(context);

                // The default Run declares no globals, so the serialized context is empty.
                Assert.Equal(0, context.Serialize().Count);
            }

            [Fact]
            public void StageConditionDefaultRunsTheStage()
            {
                IStagePrecursor condition = Condition(null);

                Assert.True(condition.CurrentValuesValid());
                Assert.True(condition.GetShouldRun(new GlobalRuntimeContext()));
            }

            [Fact]
            public void ConditionalSubBatteryDefaultRunsTheBattery()
            {
                Script script = ScriptParser.LexAndParseScript(
                    "//Should the associated battery run?\nbool RunBattery()\n{\n    return true;\n}", SubBatterySignature);

                Assert.True(RunCondition(script, new GlobalRuntimeContext(), "RunBattery"));
            }
        }

        public class BatteryVariables
        {
            [Fact]
            public void ConditionReadsTheVariableAnEarlierStageSet()
            {
                // earlier declares attempts = 1 and adds 2, leaving 3. later reads attempts as
                // extern and sets enough to 3 >= 3, which is true.
                var earlier = ScriptStage("global int attempts = 1;\nvoid Run()\n{\n    attempts += 2;\n}");
                var later = ScriptStage("extern int attempts;\nglobal bool enough;\nvoid Run()\n{\n    enough = attempts >= 3;\n}");
                IStagePrecursor condition = Condition("extern int attempts;\nbool RunStage()\n{\n    return attempts >= 3;\n}");

                // BatteryManager checks the stages last to first: the earlier declaration satisfies the dependency.
                var rectifier = new InputRectificationContainer();
                later.UpdateStateVarRectifier(rectifier);
                // Only attempts is unsatisfied. enough is declared by later itself, so it is not a
                // dependency.
                Assert.Equal(new[] { "attempts" }, rectifier.unsatisfiedVariables);
                earlier.UpdateStateVarRectifier(rectifier);
                Assert.Empty(rectifier.unsatisfiedVariables);

                var context = new GlobalRuntimeContext();
                earlier.Execute(context);
                later.Execute(context);

                Assert.True(condition.GetShouldRun(context));
                // The context holds both globals with the values the two stages left: attempts 3,
                // enough true.
                Assert.Equal("{\"attempts\":3,\"enough\":true}", context.Serialize().ToString());
            }

            [Fact]
            public void GlobalKeepsItsValueWhenALoopedBatteryAsksAgain()
            {
                Script script = ScriptParser.LexAndParseScript(
                    "global int loops = 0;\nbool RunBattery()\n{\n    loops++;\n    return loops <= 2;\n}", SubBatterySignature);

                var context = new GlobalRuntimeContext();
                // Three calls on one context raise loops to 1, 2 and 3, giving true, true, false.
                // The "= 0" initializer does not reset loops on later calls, which is why the
                // count reaches 3.
                var answers = Enumerable.Range(0, 3).Select(_ => RunCondition(script, context, "RunBattery")).ToArray();

                Assert.Equal(new[] { true, true, false }, answers);
                Assert.Equal(3, context.GetExistingValue<int>("loops"));
            }

            [Fact]
            public void DeclarationsAndDependenciesAreReportedWithTheirTypes()
            {
                var stage = ScriptStage(
                    "global double level = 40;\nglobal string label = \"a\";\nextern bool passed;\nextern int count;\n" +
                    "void Run()\n{\n    if (passed) { level -= count * 2.5; }\n}");

                var rectifier = new InputRectificationContainer();
                stage.UpdateStateVarRectifier(rectifier);

                // The list is sorted so the check does not depend on its order. Only the two
                // extern names are unsatisfied, but all four names are typed.
                Assert.Equal(new[] { "count", "passed" }, rectifier.unsatisfiedVariables.OrderBy(x => x));
                Assert.Equal(typeof(double), rectifier.typeMapping["level"].valueType);
                Assert.Equal(typeof(string), rectifier.typeMapping["label"].valueType);
                Assert.Equal(typeof(bool), rectifier.typeMapping["passed"].valueType);
                Assert.Equal(typeof(int), rectifier.typeMapping["count"].valueType);
            }
        }

        public class Language
        {
            [Fact]
            public void FunctionsLoopsAndOperatorsComputeLikeC()
            {
                // Worked values: total = 1 + … + 10 = 55. j counts down from 10 and stops at 3.
                // Fib(10) = 55. d = 3 (7/2 as integers) + 3 (7 % 4) + 0.25 + 4 + 3 + Round(2.5).
                // The expected 16.25 needs Round(2.5) to be 3. Since total > 50, the last part is
                // true.
                const string text =
                    "int total = 0;\n" +
                    "int Fib(int n) { if (n < 2) { return n; } return Fib(n - 1) + Fib(n - 2); }\n" +
                    "string Run(int limit)\n" +
                    "{\n" +
                    "    for (int i = 1; i <= limit; i++) { total += i; }\n" +
                    "    int j = 10;\n" +
                    "    while (j > 0 && !(j == 3)) { j -= 1; }\n" +
                    "    double d = 7 / 2 + 7 % 4 + 1.0 / 4 + Sqrt(16) + Max(2, 3) + Round(2.5);\n" +
                    "    return \"t=\" + total + \" j=\" + j + \" f=\" + Fib(10) + \" d=\" + d + \" \" + (total > 50 || d != 0);\n" +
                    "}";
                Script script = ScriptParser.LexAndParseScript(text, new[] { new FunctionSignature("Run", typeof(string), typeof(int)) });

                string result = script.ExecuteFunction<string>("Run", script.PrepareScript(new GlobalRuntimeContext()), 10);

                Assert.Equal("t=55 j=3 f=55 d=16.25 true", result);
            }

            [Fact]
            public void SyntaxErrorGivesLineAndColumn()
            {
                var error = Assert.Throws<ScriptParsingException>(() => ScriptParser.LexAndParseScript(
                    "void Run()\n{\n    int x = 3\n    x += 1;\n}", new[] { new FunctionSignature("Run", typeof(void)) }));

                Assert.Equal(4, error.line);
                Assert.Equal(5, error.column);
                Assert.Contains("Expected ;", error.Message);
            }

            [Fact]
            public void TypeErrorAndMissingFunctionAreParsingErrors()
            {
                var typeError = Assert.Throws<ScriptParsingException>(() => ScriptParser.LexAndParseScript(
                    "bool RunStage()\n{\n    int x = \"five\";\n    return true;\n}", new[] { new FunctionSignature("RunStage", typeof(bool)) }));
                // Column 13 is the opening quote of "five": four spaces, then "int x = ", so the
                // error points at the value of the wrong type.
                Assert.Equal((3, 13), (typeError.line, typeError.column));

                var missing = Assert.Throws<ScriptParsingException>(() => ScriptParser.LexAndParseScript(
                    "bool Other()\n{\n    return true;\n}", new[] { new FunctionSignature("RunStage", typeof(bool)) }));
                // The message for a missing function spells out the required signature.
                Assert.Contains("bool RunStage()", missing.Message);
            }
        }

        public class RuntimeFaults
        {
            [Fact]
            public void DivisionByZeroRaisesScriptRuntimeException()
            {
                // The divisor is held in a variable, so the fault appears only when the script
                // runs, as a ScriptRuntimeException.
                var stage = ScriptStage("global int ratio = 0;\nvoid Run()\n{\n    int zero = 0;\n    ratio = 10 / zero;\n}");
                stage.UpdateStateVarRectifier(new InputRectificationContainer());

                var error = Assert.Throws<ScriptRuntimeException>(() => stage.Execute(new GlobalRuntimeContext()));
                Assert.Contains("Division by zero", error.Message);
            }

            [Fact]
            public void UnsetExternVariableRaisesScriptRuntimeException()
            {
                var stage = ScriptStage("extern bool passed;\nvoid Run()\n{\n    if (passed) { return; }\n}");
                stage.UpdateStateVarRectifier(new InputRectificationContainer());

                // No earlier stage sets passed in this context, so reading it fails at run time,
                // and the message names the variable.
                var error = Assert.Throws<ScriptRuntimeException>(() => stage.Execute(new GlobalRuntimeContext()));
                Assert.Contains("passed", error.Message);
            }
        }

        public class ScriptedAlgorithms
        {
            [Fact]
            public void DefaultScriptedAlgorithmStepsTwoDownOneUp()
            {
                var algorithm = new ScriptedAlgorithm();
                algorithm.InitializeProperties();
                algorithm.Initialize(new GlobalRuntimeContext());
                // Initialize is called twice: once with the context and once with the value 0.5.
                algorithm.Initialize(0.5);

                foreach (bool correct in new[] { true, true, true, true, false })
                {
                    algorithm.SubmitTrialResult(correct);
                }

                // With the default script, four correct answers followed by one wrong answer leave
                // Step at 1 and the run not yet done.
                Assert.Equal(1, (int)algorithm.GetTrialMetaData()["Step"]);
                Assert.False(algorithm.IsDone());
            }

            [Fact]
            public void ScriptedCollectionGivesTheMeanOfItsResponses()
            {
                var algorithm = new ScriptedCollectionAlgorithm();
                algorithm.InitializeProperties();
                algorithm.Initialize();

                foreach (int response in new[] { 2, 4, 6, 8, 10, 99 })
                {
                    algorithm.SubmitTrialResult(response);
                }

                Assert.True(algorithm.IsDone());
                // The run is done after these responses, and 6.0 is the mean of only the first
                // five: (2 + 4 + 6 + 8 + 10) / 5. The mean of all six would be 21.5, so the 99 is
                // not counted.
                Assert.Equal(6.0, algorithm.GetOutputStepValue());
            }
        }
    }
}
