/*
 * Type checks, value conversions and wording for script values. IsAssignable states the only
 * implicit widening. ConvertTo turns a stored value into a declared type and reports mismatches
 * with the variable's name. FormatValue, WithArticle and TypeName build the text used for strings
 * and messages.
 */
using System;
using System.Globalization;

namespace RALNOFEN.Scripting
{
    /// <summary>Conversions and names for the values scripts handle: bool, int, double and string.</summary>
    internal static class ScriptValues
    {
        /// <summary>
        /// Covers more CLR numeric types than scripts declare, so values such as long or decimal
        /// can still be converted.
        /// </summary>
        public static bool IsNumeric(Type type)
        {
            return type == typeof(int) || type == typeof(double) || type == typeof(float) || type == typeof(long)
                || type == typeof(short) || type == typeof(byte) || type == typeof(decimal);
        }

        /// <summary>Whether a value of type <paramref name="from"/> may be stored in <paramref name="to"/> without a cast.</summary>
        public static bool IsAssignable(Type from, Type to)
        {
            // Only int widens to double. double to int, and every other pair of different types,
            // is not assignable.
            return from == to || (from == typeof(int) && to == typeof(double));
        }

        public static object ConvertTo(object value, Type type, string name)
        {
            // An object target passes any value through unchanged, including null.
            if (type == typeof(object))
            {
                return value;
            }

            if (value == null)
            {
                // Null is kept for reference types such as string, but a value type cannot be
                // empty.
                if (!type.IsValueType)
                {
                    return null;
                }
                throw new ScriptRuntimeException($"Variable \"{name}\" of type {TypeName(type)} cannot be empty");
            }

            if (type.IsInstanceOfType(value))
            {
                return value;
            }

            if (IsNumeric(type) && IsNumeric(value.GetType()))
            {
                if (type == typeof(int) || type == typeof(long) || type == typeof(short) || type == typeof(byte))
                {
                    // Integral targets accept only whole numbers: 3.0 becomes 3, while 2.5 throws.
                    // NaN also fails this check.
                    double number = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    if (Math.Floor(number) != number)
                    {
                        throw new ScriptRuntimeException($"Variable \"{name}\" of type {TypeName(type)} cannot hold {FormatValue(value)}");
                    }
                }
                return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }

            if (type == typeof(string))
            {
                // Any other value becomes its text, for example true becomes "true" and 2.5
                // becomes "2.5".
                return FormatValue(value);
            }

            throw new ScriptRuntimeException($"Variable \"{name}\" holds {WithArticle(value.GetType())}, not {WithArticle(type)}");
        }

        public static string FormatValue(object value)
        {
            switch (value)
            {
                case null:
                    return "";
                case bool b:
                    return b ? "true" : "false";
                case IFormattable f:
                    // The invariant culture keeps the decimal point a dot whatever the device's
                    // language.
                    return f.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return value.ToString();
            }
        }

        public static string WithArticle(Type type)
        {
            string name = TypeName(type);
            // The article depends on the first letter: "an int", "a double", and "an Int64" for
            // long.
            return ("aeiou".IndexOf(char.ToLowerInvariant(name[0])) >= 0 ? "an " : "a ") + name;
        }

        public static string TypeName(Type type)
        {
            if (type == typeof(void))
            {
                return "void";
            }
            if (type == typeof(bool))
            {
                return "bool";
            }
            if (type == typeof(int))
            {
                return "int";
            }
            if (type == typeof(double))
            {
                return "double";
            }
            if (type == typeof(string))
            {
                return "string";
            }
            // Other types use their CLR short name, for example Int64 or Single.
            return type.Name;
        }
    }
}
