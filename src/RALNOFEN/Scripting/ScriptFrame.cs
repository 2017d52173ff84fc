namespace RALNOFEN.Scripting
{
    /// <summary>The state of one running function call: its locals and its return value.</summary>
    internal class ScriptFrame
    {
        public readonly ScriptRuntimeContext context;
        public readonly object[] locals;
        public readonly int depth;
        public object returnValue;

        public ScriptFrame(ScriptRuntimeContext context, int localCount, int depth)
        {
            this.context = context;
            locals = new object[localCount];
            this.depth = depth;
        }
    }
}
