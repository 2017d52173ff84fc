// Part of the UnityEngine stand-in (not a Unity type): which fields Unity's serializer would keep (public or [SerializeField],
// not static, readonly or [NonSerialized], of a serializable type). Placeholders and Instantiate follow these rules.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.StandIn
{
    internal static class Serialization
    {
        internal static bool IsSerialized(FieldInfo field)
        {
            if (field.IsStatic || field.IsInitOnly || field.IsNotSerialized || field.IsLiteral)
            {
                return false;
            }
            if (!field.IsPublic && !field.IsDefined(typeof(SerializeField), true))
            {
                return false;
            }
            return IsSerializableType(field.FieldType);
        }

        internal static bool IsSerializableType(Type type)
        {
            if (type.IsArray)
            {
                return type.GetArrayRank() == 1 && IsElementType(type.GetElementType());
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsElementType(type.GetGenericArguments()[0]);
            }
            return IsElementType(type);
        }

        // A [Serializable] class or struct of the app or of the stand-ins (not a Unity object, not a collection).
        internal static bool IsPlainSerializable(Type type)
        {
            return (type.IsClass || (type.IsValueType && !type.IsPrimitive && !type.IsEnum)) && type.IsSerializable
                && !typeof(Object).IsAssignableFrom(type) && !typeof(Delegate).IsAssignableFrom(type)
                && type != typeof(string) && !type.IsArray && !type.IsGenericTypeDefinition
                && (type.Namespace == null || !type.Namespace.StartsWith("System", StringComparison.Ordinal));
        }

        private static bool IsElementType(Type type)
        {
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
                || typeof(Object).IsAssignableFrom(type) || IsPlainSerializable(type);
        }
    }
}
