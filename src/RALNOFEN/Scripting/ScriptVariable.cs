using System;

namespace RALNOFEN.Scripting
{
    internal enum VariableScope
    {
        /// <summary>A local of a function call or of a top-level initializer.</summary>
        Local,
        /// <summary>A variable declared at the top of the script: lives as long as the prepared script.</summary>
        Script,
        /// <summary>A battery variable the script declares with <c>global</c>: lives in the GlobalRuntimeContext.</summary>
        Global,
        /// <summary>A battery variable an earlier stage set, read with <c>extern</c>.</summary>
        Extern
    }

    /// <summary>Where a name the parser resolved is stored, and its type.</summary>
    internal class ScriptVariable
    {
        public readonly string name;
        public readonly Type type;
        public readonly VariableScope scope;
        public readonly int index;

        public ScriptVariable(string name, Type type, VariableScope scope, int index)
        {
            this.name = name;
            this.type = type;
            this.scope = scope;
            this.index = index;
        }

        public bool IsReadOnly => scope == VariableScope.Extern;

        public object Get(ScriptFrame frame)
        {
            switch (scope)
            {
                case VariableScope.Local:
                    return frame.locals[index];
                case VariableScope.Script:
                    return frame.context.scriptVariables[index];
                default:
                    return ScriptValues.ConvertTo(frame.context.globalContext.GetExistingValue<object>(name), type, name);
            }
        }

        public void Set(ScriptFrame frame, object value)
        {
            switch (scope)
            {
                case VariableScope.Local:
                    frame.locals[index] = value;
                    break;
                case VariableScope.Script:
                    frame.context.scriptVariables[index] = value;
                    break;
                default:
                    frame.context.globalContext.SetExistingValue(name, value);
                    break;
            }
        }

        public static object DefaultValue(Type type)
        {
            if (type == typeof(bool))
            {
                return false;
            }
            if (type == typeof(int))
            {
                return 0;
            }
            if (type == typeof(double))
            {
                return 0.0;
            }
            return "";
        }
    }
}
