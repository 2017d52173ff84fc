/*
 * Describes a function a script must define; the compiler compares its return and argument types
 * exactly against the script's declaration and uses ToString in the error message.
 */
using System;
using System.Linq;

namespace RALNOFEN.Scripting
{
    /// <summary>A function that a script must define: its name, return type and argument types.</summary>
    public class FunctionSignature
    {
        public readonly string identifier;
        public readonly Type returnType;
        public readonly Type[] argumentTypes;

        public FunctionSignature(string identifier, Type returnType, params Type[] argumentTypes)
        {
            this.identifier = identifier;
            this.returnType = returnType;
            // An explicit null becomes an empty array, so the signature then matches a
            // parameterless function.
            this.argumentTypes = argumentTypes ?? new Type[0];
        }

        public override string ToString()
        {
            return $"{ScriptValues.TypeName(returnType)} {identifier}({string.Join(", ", argumentTypes.Select(ScriptValues.TypeName))})";
        }
    }
}
