namespace RALNOFEN.Scripting
{
    public static class ScriptParser
    {
        /// <summary>
        /// Parses script text and checks it defines each required function with its signature.
        /// Throws <see cref="ScriptParsingException"/> with the line and column of the first fault.
        /// </summary>
        public static Script LexAndParseScript(string text, FunctionSignature[] requiredFunctions)
        {
            var tokens = ScriptLexer.Lex(text);
            return new ScriptCompiler(tokens, requiredFunctions ?? new FunctionSignature[0]).Compile();
        }
    }
}
