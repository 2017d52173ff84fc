using RALNOFEN.Scripting;

namespace RALNOFEN.Parameters.Algorithms.Scripted
{
    /// <summary>
    /// The script of a scripted algorithm: parsed once for its text, prepared against the battery's variables when
    /// the stage initializes its scripts, or against an empty context when the task starts the algorithm directly.
    /// </summary>
    internal class AlgorithmScript
    {
        private readonly FunctionSignature[] requiredFunctions;
        private Script script;
        private string parsedText;
        private ScriptRuntimeContext context;

        public AlgorithmScript(params FunctionSignature[] requiredFunctions)
        {
            this.requiredFunctions = requiredFunctions;
        }

        public void Prepare(string text, GlobalRuntimeContext globalContext)
        {
            if (script == null || parsedText != text)
            {
                script = ScriptParser.LexAndParseScript(text, requiredFunctions);
                parsedText = text;
            }
            context = script.PrepareScript(globalContext);
        }

        public T Call<T>(string text, string functionName, params object[] arguments)
        {
            EnsurePrepared(text);
            return script.ExecuteFunction<T>(functionName, context, arguments);
        }

        public void Call(string text, string functionName, params object[] arguments)
        {
            EnsurePrepared(text);
            script.ExecuteFunction(functionName, context, arguments);
        }

        private void EnsurePrepared(string text)
        {
            if (context == null || parsedText != text)
            {
                Prepare(text, new GlobalRuntimeContext());
            }
        }
    }
}
