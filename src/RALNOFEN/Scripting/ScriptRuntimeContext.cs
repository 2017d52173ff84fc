namespace RALNOFEN.Scripting
{
    /// <summary>
    /// A script prepared to run against a battery's variables: holds the script's own top-level variables,
    /// which keep their values from one function call to the next.
    /// </summary>
    public class ScriptRuntimeContext
    {
        internal readonly Script script;
        internal readonly GlobalRuntimeContext globalContext;
        internal readonly object[] scriptVariables;

        internal ScriptRuntimeContext(Script script, GlobalRuntimeContext globalContext, int scriptVariableCount)
        {
            this.script = script;
            this.globalContext = globalContext;
            scriptVariables = new object[scriptVariableCount];
        }
    }
}
