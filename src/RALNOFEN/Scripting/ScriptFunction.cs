/*
 * Describes a function the script defines and runs one call to it. The constructor stores the
 * signature, while localCount and body are assigned afterwards and must be set before Invoke,
 * which reads both. Each call gets a fresh ScriptFrame, so recursive calls do not share locals.
 */
using System;

namespace RALNOFEN.Scripting
{
    /// <summary>A function the script defines.</summary>
    internal class ScriptFunction
    {
        /// <summary>
        /// A call whose depth is above this value throws instead of recursing further.
        /// </summary>
        private const int MaxCallDepth = 200;

        public readonly string name;
        public readonly Type returnType;
        public readonly Type[] parameterTypes;
        public readonly string[] parameterNames;
        public readonly Token nameToken;
        public int localCount;
        public Func<ScriptFrame, bool> body;

        public ScriptFunction(string name, Type returnType, Type[] parameterTypes, string[] parameterNames, Token nameToken)
        {
            this.name = name;
            this.returnType = returnType;
            this.parameterTypes = parameterTypes;
            this.parameterNames = parameterNames;
            this.nameToken = nameToken;
        }

        public object Invoke(ScriptRuntimeContext context, object[] arguments, int depth)
        {
            if (depth > MaxCallDepth)
            {
                throw new ScriptRuntimeException($"Too many nested calls in function {name}");
            }

            // Arguments fill the first local slots in order, so localCount must be at least the
            // argument count or Array.Copy throws.
            var frame = new ScriptFrame(context, localCount, depth);
            Array.Copy(arguments, frame.locals, arguments.Length);

            // The body's result tells whether it ended through a return. A void function that
            // falls off the end returns the frame's null returnValue.
            bool returned = body(frame);
            if (!returned && returnType != typeof(void))
            {
                throw new ScriptRuntimeException($"Function {name} ended without returning a value");
            }
            return frame.returnValue;
        }
    }
}
