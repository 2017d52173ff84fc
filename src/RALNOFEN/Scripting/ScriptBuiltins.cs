/*
 * Type-checks and evaluates the ten math built-ins for the compiler. At compile time ResultType
 * picks a result type from the argument types. At run time Call uses that same result type to
 * choose between integer and floating-point evaluation. The compiler uses Exists both to recognise
 * built-in calls and to forbid script functions with these names.
 */
using System;
using System.Collections.Generic;

namespace RALNOFEN.Scripting
{
    /// <summary>The math functions scripts may call: Abs, Min, Max, Floor, Ceiling, Round, Sqrt, Pow, Log, Exp.</summary>
    internal static class ScriptBuiltins
    {
        private static readonly HashSet<string> Names = new HashSet<string>
        {
            "Abs", "Min", "Max", "Floor", "Ceiling", "Round", "Sqrt", "Pow", "Log", "Exp"
        };

        public static bool Exists(string name)
        {
            return Names.Contains(name);
        }

        /// <summary>The result type of the call, or null when the arguments don't fit; sets the number of arguments expected.</summary>
        public static Type ResultType(string name, Type[] argumentTypes, out int arity)
        {
            // Min, Max and Pow take two arguments and the rest take one. arity is set even when
            // the result is null, so the caller can name the expected count.
            arity = name == "Min" || name == "Max" || name == "Pow" ? 2 : 1;
            if (argumentTypes.Length != arity)
            {
                return null;
            }
            foreach (Type type in argumentTypes)
            {
                // Only int and double are accepted; a bool or string argument makes the call fail
                // to type-check.
                if (type != typeof(int) && type != typeof(double))
                {
                    return null;
                }
            }

            bool allInt = Array.TrueForAll(argumentTypes, x => x == typeof(int));
            switch (name)
            {
                case "Abs":
                case "Min":
                case "Max":
                    // Example: Min(2, 3) is an int, Min(2, 3.5) is a double, and Abs(-4) stays an
                    // int.
                    return allInt ? typeof(int) : typeof(double);
                case "Floor":
                case "Ceiling":
                case "Round":
                    // The rounding functions always give an int, even from a double argument;
                    // every other built-in gives a double.
                    return typeof(int);
                default:
                    return typeof(double);
            }
        }

        public static object Call(string name, Type resultType, object[] arguments)
        {
            // ResultType typed Abs, Min and Max with all-int arguments as int, so here they are
            // computed on ints and return an int.
            if (resultType == typeof(int) && (name == "Abs" || name == "Min" || name == "Max"))
            {
                int a = (int)arguments[0];
                switch (name)
                {
                    case "Abs":
                        return Math.Abs(a);
                    case "Min":
                        return Math.Min(a, (int)arguments[1]);
                    default:
                        return Math.Max(a, (int)arguments[1]);
                }
            }

            double x = Convert.ToDouble(arguments[0]);
            switch (name)
            {
                case "Abs":
                    return Math.Abs(x);
                case "Min":
                    return Math.Min(x, Convert.ToDouble(arguments[1]));
                case "Max":
                    return Math.Max(x, Convert.ToDouble(arguments[1]));
                case "Floor":
                    return ToInt(Math.Floor(x), name);
                case "Ceiling":
                    return ToInt(Math.Ceiling(x), name);
                case "Round":
                    // Midpoints round away from zero: Round(2.5) is 3 and Round(-2.5) is -3.
                    return ToInt(Math.Round(x, MidpointRounding.AwayFromZero), name);
                case "Sqrt":
                    return Math.Sqrt(x);
                case "Pow":
                    return Math.Pow(x, Convert.ToDouble(arguments[1]));
                case "Log":
                    return Math.Log(x);
                default:
                    return Math.Exp(x);
            }
        }

        private static int ToInt(double value, string name)
        {
            // NaN, as from Floor(Sqrt(-1)), and results outside the int range, as from
            // Ceiling(3e9), raise a script error instead of giving an unspecified cast result.
            if (double.IsNaN(value) || value > int.MaxValue || value < int.MinValue)
            {
                throw new ScriptRuntimeException($"{name} of {value} does not fit in an int");
            }
            return (int)value;
        }
    }
}
