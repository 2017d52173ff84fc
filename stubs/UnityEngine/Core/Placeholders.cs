// Part of the UnityEngine stand-in (not a Unity type): blank placeholders for what unwritten scenes and prefabs would hold.
// When a component is added, each null serialized reference of a UnityEngine.Object type gets a child object named after the
// field (holding a component of the field's type, or blank; a prefab placeholder for a 'Prefab'/'Template' field), or a
// blank asset; a reference to an app component that the object or one above it holds is linked to that one; null serialized arrays and lists become empty
// and null [Serializable] classes get an instance. A placeholder object answers GetComponent by adding what it lacks.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.StandIn
{
    public static class Placeholders
    {
        private const int MaxDepth = 3;
        private const int MaxNesting = 3;
        private static readonly Dictionary<Type, Type> concreteTypes = new Dictionary<Type, Type>();

        // Hook for the stand-ins: a prefab that is not written (e.g. a Resources prefab). Like a prefab asset it is in no
        // scene (not among the roots) and its components get no messages; its clones are live placeholder objects.
        public static GameObject Create(string name)
        {
            GameObject go = new GameObject(name);
            Engine.RemoveRoot(go);
            go.isPlaceholder = true;
            go.isPrefabAsset = true;
            return go;
        }

        internal static void Fill(Component component)
        {
            Type type = component.GetType();
            if (type.Assembly == typeof(Object).Assembly)
            {
                return;
            }
            FillFields(component, type, component.gameObject, 0);
        }

        // The component a placeholder object would have had: added on demand (never for interfaces or the app's abstract types).
        internal static Component AddMissing(GameObject go, Type type)
        {
            Type concrete = Concrete(type);
            if (concrete == null || !typeof(Component).IsAssignableFrom(concrete))
            {
                return null;
            }
            return Engine.AddComponent(go, concrete);
        }

        // The type to create for a field or lookup of the given type: itself, or for an abstract stand-in type (TMP_Text,
        // Graphic...) its nearest concrete subclass; null when none can be made.
        internal static Type Concrete(Type type)
        {
            if (type.IsInterface || type == typeof(Component) || type == typeof(Behaviour) || type == typeof(MonoBehaviour) || type == typeof(Object))
            {
                return null;
            }
            if (!type.IsAbstract)
            {
                return type;
            }
            if (type.Assembly != typeof(Object).Assembly)
            {
                return null;
            }
            if (!concreteTypes.TryGetValue(type, out Type found))
            {
                found = type.Assembly.GetTypes()
                    .Where(t => !t.IsAbstract && !t.ContainsGenericParameters && type.IsAssignableFrom(t) && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                    .OrderBy(t => Distance(t, type))
                    .ThenBy(t => t.FullName, StringComparer.Ordinal)
                    .FirstOrDefault();
                concreteTypes[type] = found;
            }
            return found;
        }

        private static int Distance(Type derived, Type baseType)
        {
            int distance = 0;
            for (Type t = derived; t != null && t != baseType; t = t.BaseType)
            {
                distance++;
            }
            return distance;
        }

        private static void FillFields(object target, Type type, GameObject owner, int nesting)
        {
            for (Type t = type; t != null && t.Assembly != typeof(Object).Assembly && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!Serialization.IsSerialized(field))
                    {
                        continue;
                    }
                    object value = field.GetValue(target);
                    object filled = Make(field.FieldType, field.Name, value, owner, nesting);
                    if (!ReferenceEquals(filled, value))
                    {
                        field.SetValue(target, filled);
                    }
                }
            }
        }

        private static object Make(Type fieldType, string fieldName, object value, GameObject owner, int nesting)
        {
            if (typeof(Object).IsAssignableFrom(fieldType))
            {
                return value is Object o && !Object.IsNull(o) ? value : MakeObject(fieldType, fieldName, owner) ?? value;
            }
            if (value != null)
            {
                if (nesting < MaxNesting && Serialization.IsPlainSerializable(fieldType) && !fieldType.IsValueType)
                {
                    FillFields(value, value.GetType(), owner, nesting + 1);
                }
                return value;
            }
            if (fieldType.IsArray)
            {
                return Array.CreateInstance(fieldType.GetElementType(), 0);
            }
            if (fieldType.IsGenericType && fieldType.GetGenericTypeDefinition() == typeof(List<>))
            {
                return Activator.CreateInstance(fieldType);
            }
            if (nesting < MaxNesting && Serialization.IsPlainSerializable(fieldType) && !fieldType.IsValueType && !fieldType.IsAbstract
                && fieldType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                object instance = Activator.CreateInstance(fieldType, true);
                FillFields(instance, fieldType, owner, nesting + 1);
                return instance;
            }
            return null;
        }

        // By the project's naming, a 'xxxPrefab' or 'xxxTemplate' field holds something to Instantiate: it becomes a prefab
        // placeholder (outside the hierarchy, no messages) rather than a live child.
        private static bool IsPrefabField(string fieldName)
        {
            return fieldName.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0
                || fieldName.IndexOf("template", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static Object MakeObject(Type fieldType, string fieldName, GameObject owner)
        {
            if (fieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(fieldType))
            {
                Type concrete = fieldType == typeof(GameObject) ? fieldType : Concrete(fieldType);
                // An app component that an object above already holds is the one the scene would have linked.
                for (Transform t = owner.transform; concrete != null && concrete != typeof(GameObject)
                    && fieldType.Assembly != typeof(Object).Assembly && t != null; t = t.parent)
                {
                    Component above = t.gameObject.FindComponent(fieldType);
                    if (above != null)
                    {
                        return above;
                    }
                }
                if (concrete == null || owner.placeholderDepth >= MaxDepth)
                {
                    return null;
                }
                GameObject child = new GameObject(fieldName);
                child.isPlaceholder = true;
                child.placeholderDepth = owner.placeholderDepth + 1;
                if (IsPrefabField(fieldName))
                {
                    Engine.RemoveRoot(child);
                    child.isPrefabAsset = true;
                }
                else
                {
                    child.transform.SetParent(owner.transform, false);
                }
                if (concrete == typeof(GameObject))
                {
                    return child;
                }
                return Engine.AddComponent(child, concrete);
            }
            Type assetType = Concrete(fieldType);
            if (assetType == null || assetType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
            {
                return null;
            }
            try
            {
                Object asset = (Object)Activator.CreateInstance(assetType, true);
                asset.name = fieldName;
                return asset;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return null;
            }
        }
    }
}
