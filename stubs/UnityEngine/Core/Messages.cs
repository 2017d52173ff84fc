// Part of the UnityEngine stand-in (not a Unity type): finds a MonoBehaviour's message methods (Awake, Start, Update, ...) by
// reflection on its class and its bases, any access, as Unity does, and calls them reporting exceptions to the log.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.StandIn
{
    internal sealed class Messages
    {
        private static readonly Dictionary<Type, Messages> cache = new Dictionary<Type, Messages>();

        internal MethodInfo Awake;
        internal MethodInfo OnEnable;
        internal MethodInfo OnDisable;
        internal MethodInfo Start;
        internal MethodInfo Update;
        internal MethodInfo OnDestroy;
        internal MethodInfo OnGUI;

        internal static Messages For(Component component)
        {
            Type type = component.GetType();
            if (!cache.TryGetValue(type, out Messages messages))
            {
                messages = new Messages();
                if (component is MonoBehaviour)
                {
                    messages.Awake = Find(type, "Awake");
                    messages.OnEnable = Find(type, "OnEnable");
                    messages.OnDisable = Find(type, "OnDisable");
                    messages.Start = Find(type, "Start");
                    messages.Update = Find(type, "Update");
                    messages.OnDestroy = Find(type, "OnDestroy");
                    messages.OnGUI = Find(type, "OnGUI");
                }
                cache[type] = messages;
            }
            return messages;
        }

        // Calls a message; an IEnumerator result (an 'IEnumerator Start') is returned for the caller to run as a coroutine.
        internal static object Call(MethodInfo method, Component target)
        {
            if (method == null)
            {
                return null;
            }
            // So that an 'async void' message started outside a frame (AddComponent, a host action) still continues on the frame loop.
            return FrameSynchronizationContext.Instance.Within(() =>
            {
                try
                {
                    return method.Invoke(target, null);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException ?? e);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                return null;
            });
        }

        private static MethodInfo Find(Type type, string name)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo method = t.GetMethod(name, flags, null, Type.EmptyTypes, null);
                if (method != null && !method.ContainsGenericParameters && (method.ReturnType == typeof(void) || method.ReturnType == typeof(IEnumerator)))
                {
                    return method;
                }
            }
            return null;
        }
    }
}
