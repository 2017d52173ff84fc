/*
 * Holds a compiled script and runs it against the battery's variables. PrepareScript has to be
 * called first: it builds a ScriptRuntimeContext with one slot per script-level variable, checks
 * the extern variables against the GlobalRuntimeContext and runs the top-level initializers.
 * ExecuteFunction then runs a compiled function in that context, converting the caller's arguments
 * to the parameter types; the generic overload also converts the result. A context belongs to the
 * script that prepared it, because its slots are indexed by that script's variables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RALNOFEN.Parameters;

namespace RALNOFEN.Scripting
{
    /// <summary>A parsed script: its functions, its top-level variables and the battery variables it sets and reads.</summary>
    public class Script
    {
        private readonly Dictionary<string, ScriptFunction> functions;
        /// <summary>
        /// One entry per script-level variable, and the position of each entry is that variable's
        /// slot index in the runtime context.
        /// </summary>
        private readonly Type[] scriptVariableTypes;
        /// <summary>
        /// The compiled top-level initializers, in source order.
        /// </summary>
        private readonly List<Action<ScriptFrame>> initializers;
        private readonly List<ScriptVariable> declarations;
        private readonly List<ScriptVariable> dependencies;

        internal Script(
            Dictionary<string, ScriptFunction> functions,
            Type[] scriptVariableTypes,
            List<Action<ScriptFrame>> initializers,
            List<ScriptVariable> declarations,
            List<ScriptVariable> dependencies)
        {
            this.functions = functions;
            this.scriptVariableTypes = scriptVariableTypes;
            this.initializers = initializers;
            this.declarations = declarations;
            this.dependencies = dependencies;
        }

        /// <summary>The battery variables the script declares with <c>global</c> (and so sets).</summary>
        public IEnumerable<KeyInfo> GetDeclarations()
        {
            // Builds new KeyInfo entries into a new list on each call, so callers can enumerate
            // them freely.
            return declarations.Select(x => new KeyInfo(x.name, x.type)).ToList();
        }

        /// <summary>The battery variables the script reads with <c>extern</c>, which earlier stages must set.</summary>
        public IEnumerable<KeyInfo> GetDependencies()
        {
            return dependencies.Select(x => new KeyInfo(x.name, x.type)).ToList();
        }

        /// <summary>
        /// Binds the script to the battery's variables: checks that each extern variable is set, declares each
        /// global variable that is not set yet with its initial value, and initializes the script's own variables.
        /// </summary>
        public ScriptRuntimeContext PrepareScript(GlobalRuntimeContext globalContext)
        {
            if (globalContext == null)
            {
                throw new ArgumentNullException(nameof(globalContext));
            }

            var context = new ScriptRuntimeContext(this, globalContext, scriptVariableTypes.Length);
            for (int i = 0; i < scriptVariableTypes.Length; i++)
            {
                // Every slot gets its type's default before any initializer runs. A variable with
                // no initializer, or one read by an initializer that runs before its own, holds
                // that default.
                context.scriptVariables[i] = ScriptVariable.DefaultValue(scriptVariableTypes[i]);
            }

            // The extern checks run before the initializers, so an initializer that reads an
            // extern variable never finds it missing.
            foreach (ScriptVariable dependency in dependencies)
            {
                if (!globalContext.VariableExists(dependency.name))
                {
                    throw new ScriptRuntimeException($"Extern variable \"{dependency.name}\" has not been set by an earlier stage");
                }

                Type existing = globalContext.GetVariableType(dependency.name);
                // The type already held must pass ScriptValues.IsAssignable against the declared
                // type. Global declarations are checked instead by their own initializers, and
                // there the types must match exactly.
                if (!ScriptValues.IsAssignable(existing, dependency.type))
                {
                    throw new ScriptRuntimeException(
                        $"Extern variable \"{dependency.name}\" is declared {ScriptValues.TypeName(dependency.type)} but holds {ScriptValues.WithArticle(existing)}");
                }
            }

            // Initializers run at depth 0 with no local slots, because they only touch script and
            // battery variables.
            var frame = new ScriptFrame(context, 0, 0);
            foreach (Action<ScriptFrame> initializer in initializers)
            {
                initializer(frame);
            }

            return context;
        }

        /// <summary>Runs a function of the script and returns its value (null for a void function).</summary>
        public object ExecuteFunction(string functionName, ScriptRuntimeContext context, params object[] arguments)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }
            // Slot indices are specific to the script that prepared the context, so a context from
            // another script is refused.
            if (context.script != this)
            {
                throw new ArgumentException("The runtime context was prepared for another script", nameof(context));
            }
            if (!functions.TryGetValue(functionName, out ScriptFunction function))
            {
                throw new ScriptRuntimeException($"The script has no function named {functionName}");
            }

            // A null argument array counts as zero arguments.
            arguments = arguments ?? new object[0];
            if (arguments.Length != function.parameterTypes.Length)
            {
                throw new ScriptRuntimeException(
                    $"Function {functionName} takes {function.parameterTypes.Length} arguments, not {arguments.Length}");
            }

            var converted = new object[arguments.Length];
            for (int i = 0; i < arguments.Length; i++)
            {
                // Each argument passes through ScriptValues.ConvertTo with its parameter's type
                // and name before the compiled body sees it.
                converted[i] = ScriptValues.ConvertTo(arguments[i], function.parameterTypes[i], function.parameterNames[i]);
            }

            // Calls from the host start at depth 0; calls made from script code pass the caller's
            // depth plus one.
            return function.Invoke(context, converted, 0);
        }

        public T ExecuteFunction<T>(string functionName, ScriptRuntimeContext context, params object[] arguments)
        {
            // A void function is refused before it runs, so none of its side effects happen when a
            // value was asked for. An unknown name falls through to the other overload, which
            // reports it.
            if (functions.TryGetValue(functionName, out ScriptFunction function) && function.returnType == typeof(void))
            {
                throw new ScriptRuntimeException($"Function {functionName} returns no value");
            }
            object result = ExecuteFunction(functionName, context, arguments);
            return (T)ScriptValues.ConvertTo(result, typeof(T), functionName);
        }
    }
}
