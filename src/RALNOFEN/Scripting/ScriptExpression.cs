using System;

namespace RALNOFEN.Scripting
{
    /// <summary>A parsed expression: its static type and the code that evaluates it.</summary>
    internal class ScriptExpression
    {
        public readonly Type type;
        public readonly Func<ScriptFrame, object> evaluate;

        /// <summary>The variable when the expression is a bare name, so that it can be assigned.</summary>
        public readonly ScriptVariable variable;

        /// <summary>Whether the expression may stand alone as a statement (assignment, call, ++ or --).</summary>
        public readonly bool isStatement;

        public ScriptExpression(Type type, Func<ScriptFrame, object> evaluate, ScriptVariable variable = null, bool isStatement = false)
        {
            this.type = type;
            this.evaluate = evaluate;
            this.variable = variable;
            this.isStatement = isStatement;
        }
    }
}
