// Part of the UnityEngine stand-in (not a Unity type): Object.Instantiate. A GameObject (or a component's GameObject) is
// cloned with its whole hierarchy; serialized fields of the app's components (all fields of the stand-ins' own components)
// are copied, with every reference into the original hierarchy pointed at the matching clone; arrays, lists and
// serializable classes are copied, UnityEvents start without listeners. Other objects (assets) are copied field by field.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine.StandIn
{
    internal static class Cloner
    {
        private const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private const int MaxDepth = 8;

        internal static Object Clone(Object original, Transform parent, bool hasParent, bool worldPositionStays)
        {
            if (Object.IsNull(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject sourceRoot = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceRoot == null)
            {
                return CloneAsset(original, map);
            }

            List<(Component source, Component clone)> pairs = new List<(Component, Component)>();
            GameObject root = CloneTree(sourceRoot, map, pairs);
            root.name = sourceRoot.name + "(Clone)";
            if (sourceRoot.parentObject != null && (!hasParent || parent == null || worldPositionStays))
            {
                root.transform.position = sourceRoot.transform.position;
                root.transform.rotation = sourceRoot.transform.rotation;
            }
            if (hasParent && parent != null)
            {
                root.transform.SetParent(parent, worldPositionStays);
            }
            foreach ((Component source, Component clone) in pairs)
            {
                CopyFields(source, clone, source.GetType(), map, 0);
                if (source is Behaviour sourceBehaviour)
                {
                    ((Behaviour)clone).enabledValue = sourceBehaviour.enabledValue;
                }
            }
            // A prefab's clone rests as the prefab looks; a scene object's clone keeps the original's resting look.
            if (Engine.InPrefabAsset(sourceRoot))
            {
                Engine.KeepRestingLooks(root);
            }
            root.SetActive(sourceRoot.activeSelf);
            return original is GameObject ? root : (Object)map[original];
        }

        // Builds the clone inactive (its root) so that no message runs before every reference is in place.
        private static GameObject CloneTree(GameObject source, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            GameObject go = new GameObject(source.name, false);
            go.tag = source.tag;
            go.isPlaceholder = source.isPlaceholder;
            go.placeholderDepth = source.placeholderDepth;
            go.localRotationValue = source.localRotationValue;
            go.localScaleValue = source.localScaleValue;
            go.localPositionValue = source.localPositionValue;
            if (source.transform is RectTransform sourceRect)
            {
                bool placeholder = go.isPlaceholder;
                go.isPlaceholder = false;
                Engine.ToRectTransform(go).CopyLayout(sourceRect);
                go.isPlaceholder = placeholder;
                go.localPositionValue = source.localPositionValue;
            }
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (Component component in source.components)
            {
                if (component is Transform || component.destroyed)
                {
                    continue;
                }
                Component clone = Engine.CreateComponent(go, component.GetType());
                go.components.Add(clone);
                map[component] = clone;
                pairs.Add((component, clone));
            }
            foreach (GameObject child in source.children)
            {
                if (child.destroyed)
                {
                    continue;
                }
                GameObject childClone = CloneTree(child, map, pairs);
                Engine.RemoveRoot(childClone);
                childClone.parentObject = go;
                go.children.Add(childClone);
                childClone.activeSelfValue = child.activeSelfValue;
            }
            return go;
        }

        private static Object CloneAsset(Object original, Dictionary<object, object> map)
        {
            Object copy = original.ShallowCopy();
            copy.ResetIdentityAfterCopy();
            map[original] = copy;
            for (Type t = original.GetType(); t != null && t != typeof(Object); t = t.BaseType)
            {
                // Every instance field is copied, serialized or not, whereas Unity's Instantiate
                // of an asset copies only serialized fields and leaves the others at their initial
                // values.
                foreach (FieldInfo field in t.GetFields(InstanceFields))
                {
                    if (!field.IsStatic)
                    {
                        field.SetValue(copy, CopyValue(field.GetValue(original), map, true, 0));
                    }
                }
            }
            copy.name = original.name + "(Clone)";
            return copy;
        }

        private static void CopyFields(object source, object target, Type type, Dictionary<object, object> map, int depth)
        {
            for (Type t = type; t != null && !IsCoreType(t) && t != typeof(object); t = t.BaseType)
            {
                bool standIn = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo field in t.GetFields(InstanceFields))
                {
                    if (field.IsLiteral || (!standIn && !Serialization.IsSerialized(field)))
                    {
                        continue;
                    }
                    field.SetValue(target, CopyValue(field.GetValue(source), map, standIn, depth));
                }
            }
        }

        private static object CopyValue(object value, Dictionary<object, object> map, bool standIn, int depth)
        {
            if (value == null || value is string || value is Type || value is Delegate)
            {
                return value;
            }
            Type type = value.GetType();
            // A struct is copied as it stands. A List or array inside it stays shared with the
            // original, and an Object reference inside it still points into the original
            // hierarchy. Unity copies a serialized struct's fields as it does a class's, remapping
            // such references.
            if (type.IsPrimitive || type.IsEnum || type.IsValueType || value is Object)
            {
                return value is Object && map.TryGetValue(value, out object mapped) ? mapped : value;
            }
            if (map.TryGetValue(value, out object done))
            {
                return done;
            }
            if (depth >= MaxDepth)
            {
                return value;
            }
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                map[value] = copy;
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CopyValue(array.GetValue(i), map, standIn, depth + 1), i);
                }
                return copy;
            }
            if (type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(List<>) || type.GetGenericTypeDefinition() == typeof(Dictionary<,>)))
            {
                return CopyCollection(value, type, map, standIn, depth);
            }
            if (IsUnityEvent(type))
            {
                // Unity copies a UnityEvent's persistent calls set in the editor; here the clone
                // gets a new event with none.
                return Activator.CreateInstance(type, true);
            }
            bool ownType = type.Assembly == typeof(Object).Assembly || Serialization.IsPlainSerializable(type);
            if (!ownType || (type.Namespace != null && type.Namespace.StartsWith("System", StringComparison.Ordinal)))
            {
                return value;
            }
            object clone = type.Assembly == typeof(Object).Assembly
                ? RuntimeHelpers.GetUninitializedObject(type)
                : (type.GetConstructor(InstanceFields & ~BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null) != null ? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type));
            map[value] = clone;
            if (type.Assembly == typeof(Object).Assembly)
            {
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (FieldInfo field in t.GetFields(InstanceFields))
                    {
                        field.SetValue(clone, CopyValue(field.GetValue(value), map, true, depth + 1));
                    }
                }
            }
            else
            {
                CopyFields(value, clone, type, map, depth + 1);
            }
            return clone;
        }

        private static object CopyCollection(object value, Type type, Dictionary<object, object> map, bool standIn, int depth)
        {
            object copy = Activator.CreateInstance(type);
            map[value] = copy;
            if (copy is IDictionary dictionary)
            {
                foreach (DictionaryEntry entry in (IDictionary)value)
                {
                    dictionary[entry.Key] = CopyValue(entry.Value, map, standIn, depth + 1);
                }
            }
            else
            {
                IList list = (IList)copy;
                foreach (object item in (IList)value)
                {
                    list.Add(CopyValue(item, map, standIn, depth + 1));
                }
            }
            return copy;
        }

        private static bool IsUnityEvent(Type type)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                if (t.FullName == "UnityEngine.Events.UnityEventBase")
                {
                    return true;
                }
            }
            return false;
        }

        private static bool IsCoreType(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
                || t == typeof(Transform) || t == typeof(RectTransform);
        }
    }
}
