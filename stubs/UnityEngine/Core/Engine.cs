// Part of the UnityEngine stand-in (not a Unity type): the object registry and the component lifecycle (Awake/OnEnable on add
// or first activation, Start before the first Update, OnDisable, deferred Destroy) that UnityEngine.StandIn.Player drives.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.StandIn
{
    internal static class Engine
    {
        internal static readonly List<GameObject> RootList = new List<GameObject>();
        private static readonly List<Component> behaviours = new List<Component>();
        private static readonly List<Component> pendingStarts = new List<Component>();
        private static readonly List<Object> destroyQueue = new List<Object>();
        private static readonly List<Action> nextFrame = new List<Action>();

        [ThreadStatic]
        private static GameObject pendingOwner;

        internal static void AddRoot(GameObject go)
        {
            RootList.Add(go);
        }

        internal static void RemoveRoot(GameObject go)
        {
            RootList.Remove(go);
        }

        // Every live GameObject, parents before children, roots in creation order.
        internal static IEnumerable<GameObject> AllObjects()
        {
            foreach (GameObject root in RootList.ToArray())
            {
                foreach (GameObject go in Subtree(root))
                {
                    yield return go;
                }
            }
        }

        internal static List<GameObject> Subtree(GameObject root)
        {
            List<GameObject> result = new List<GameObject>();
            CollectSubtree(root, result);
            return result;
        }

        private static void CollectSubtree(GameObject go, List<GameObject> result)
        {
            if (go.destroyed)
            {
                return;
            }
            result.Add(go);
            foreach (GameObject child in go.children.ToArray())
            {
                CollectSubtree(child, result);
            }
        }

        internal static GameObject TakePendingOwner()
        {
            GameObject owner = pendingOwner;
            pendingOwner = null;
            return owner;
        }

        // Constructs a component so that its constructor already sees its gameObject.
        internal static Component CreateComponent(GameObject owner, Type type)
        {
            GameObject previous = pendingOwner;
            pendingOwner = owner;
            try
            {
                Component component = (Component)Activator.CreateInstance(type, true);
                component.SetOwner(owner);
                return component;
            }
            finally
            {
                pendingOwner = previous;
            }
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (Object.IsNull(go) || type == null)
            {
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform))
                {
                    return ToRectTransform(go);
                }
                return go.transform;
            }
            if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface || type.ContainsGenericParameters)
            {
                Debug.LogError("AddComponent: cannot add a component of type " + type.FullName);
                return null;
            }
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                Type required = require.m_Type0;
                if (required != null && required != type && go.FindComponent(required) == null)
                {
                    AddComponent(go, Placeholders.Concrete(required) ?? required);
                }
            }
            Component component = CreateComponent(go, type);
            go.components.Add(component);
            Placeholders.Fill(component);
            if (go.activeInHierarchy)
            {
                Activate(component);
            }
            return component;
        }

        // Replaces the object's Transform with a RectTransform holding the same place in the hierarchy and the same values.
        internal static RectTransform ToRectTransform(GameObject go)
        {
            if (go.transform is RectTransform existing)
            {
                return existing;
            }
            Vector3 localPosition = go.transform.localPosition;
            RectTransform rectTransform = (RectTransform)CreateComponent(go, typeof(RectTransform));
            go.SetTransform(rectTransform);
            if (go.isPlaceholder)
            {
                rectTransform.Stretch();
            }
            rectTransform.localPosition = localPosition;
            return rectTransform;
        }

        // Every component of the tree, active or not, takes its present look as its resting look.
        internal static void KeepRestingLooks(GameObject go)
        {
            foreach (Component c in go.components)
            {
                c.KeepRestingLook();
            }
            foreach (GameObject child in go.children)
            {
                KeepRestingLooks(child);
            }
        }

        internal static bool InPrefabAsset(GameObject go)
        {
            while (go.parentObject != null)
            {
                go = go.parentObject;
            }
            return go.isPrefabAsset;
        }

        internal static void OnActiveInHierarchyChanged(GameObject go, bool active)
        {
            if (active)
            {
                ActivateTree(go);
            }
            else
            {
                DeactivateTree(go);
            }
        }

        private static void ActivateTree(GameObject go)
        {
            if (!go.activeInHierarchy)
            {
                return;
            }
            foreach (Component c in go.components.ToArray())
            {
                if (!go.activeInHierarchy)
                {
                    return;
                }
                Activate(c);
            }
            foreach (GameObject child in go.children.ToArray())
            {
                if (child.activeSelf && !child.destroyed)
                {
                    ActivateTree(child);
                }
            }
        }

        private static void DeactivateTree(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                Deactivate(c);
            }
            foreach (GameObject child in go.children.ToArray())
            {
                if (child.activeSelf && !child.destroyed)
                {
                    DeactivateTree(child);
                }
            }
        }

        // Awake once, then OnEnable if enabled, then Start before the first Update.
        private static void Activate(Component c)
        {
            if (c.destroyed || !(c is MonoBehaviour behaviour) || InPrefabAsset(c.gameObject))
            {
                return;
            }
            Messages messages = Messages.For(c);
            if (!c.awoken)
            {
                c.awoken = true;
                behaviours.Add(c);
                Messages.Call(messages.Awake, c);
            }
            if (behaviour.enabledValue && !c.live && !c.destroyed && c.gameObject.activeInHierarchy)
            {
                Enable(c, messages);
            }
        }

        private static void Enable(Component c, Messages messages)
        {
            c.live = true;
            Messages.Call(messages.OnEnable, c);
            if (!c.started && !c.startQueued)
            {
                c.startQueued = true;
                pendingStarts.Add(c);
            }
        }

        private static void Deactivate(Component c)
        {
            if (c is MonoBehaviour behaviour)
            {
                Coroutines.StopAll(behaviour);
                if (c.live)
                {
                    c.live = false;
                    Messages.Call(Messages.For(c).OnDisable, c);
                }
            }
        }

        internal static void OnEnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour) || !b.awoken || b.destroyed || !b.gameObject.activeInHierarchy || InPrefabAsset(b.gameObject))
            {
                return;
            }
            Messages messages = Messages.For(b);
            if (b.enabledValue && !b.live)
            {
                Enable(b, messages);
            }
            else if (!b.enabledValue && b.live)
            {
                b.live = false;
                Messages.Call(messages.OnDisable, b);
            }
        }

        internal static void QueueDestroy(Object obj)
        {
            if (!obj.destroyQueued)
            {
                obj.destroyQueued = true;
                destroyQueue.Add(obj);
            }
        }

        internal static void ScheduleNextFrame(Action action)
        {
            nextFrame.Add(action);
        }

        internal static void RunScheduled()
        {
            Action[] actions = nextFrame.ToArray();
            nextFrame.Clear();
            foreach (Action action in actions)
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        internal static void RunStarts()
        {
            for (int pass = 0; pass < 10 && pendingStarts.Count > 0; pass++)
            {
                Component[] batch = pendingStarts.ToArray();
                pendingStarts.Clear();
                foreach (Component c in batch)
                {
                    if (c.destroyed)
                    {
                        continue;
                    }
                    if (!c.live)
                    {
                        pendingStarts.Add(c);
                        continue;
                    }
                    c.started = true;
                    c.startQueued = false;
                    if (Messages.Call(Messages.For(c).Start, c) is IEnumerator routine)
                    {
                        ((MonoBehaviour)c).StartCoroutine(routine);
                    }
                }
                if (Array.TrueForAll(batch, c => c.destroyed || !c.live))
                {
                    break;
                }
            }
        }

        internal static void RunUpdates()
        {
            foreach (Component c in behaviours.ToArray())
            {
                if (c.started && c.live && !c.destroyed)
                {
                    Messages.Call(Messages.For(c).Update, c);
                }
            }
            // OnGUI after every Update of the frame; one call stands for the frame's GUI events.
            foreach (Component c in behaviours.ToArray())
            {
                if (c.started && c.live && !c.destroyed)
                {
                    Messages.Call(Messages.For(c).OnGUI, c);
                }
            }
            behaviours.RemoveAll(c => c.destroyed);
        }

        internal static void RunDestroys()
        {
            while (destroyQueue.Count > 0)
            {
                Object[] batch = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (Object obj in batch)
                {
                    DestroyNow(obj, true);
                }
            }
        }

        internal static void DestroyNow(Object obj, bool sendMessages)
        {
            if (obj.destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                if (sendMessages && go.activeInHierarchy)
                {
                    DeactivateTree(go);
                }
                foreach (GameObject g in Subtree(go))
                {
                    foreach (Component c in g.components.ToArray())
                    {
                        EndComponent(c, sendMessages);
                    }
                    g.destroyed = true;
                }
                if (go.parentObject != null)
                {
                    go.parentObject.children.Remove(go);
                }
                else
                {
                    RemoveRoot(go);
                }
            }
            else if (obj is Component component)
            {
                if (component is Transform)
                {
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    component.destroyQueued = false;
                    return;
                }
                if (sendMessages)
                {
                    Deactivate(component);
                }
                EndComponent(component, sendMessages);
                component.gameObject?.components.Remove(component);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        private static void EndComponent(Component c, bool sendMessages)
        {
            if (c is MonoBehaviour behaviour)
            {
                Coroutines.StopAll(behaviour);
                if (sendMessages && c.awoken)
                {
                    Messages.Call(Messages.For(c).OnDestroy, c);
                }
            }
            c.live = false;
            c.destroyed = true;
        }

        internal static void Reset()
        {
            foreach (GameObject root in RootList.ToArray())
            {
                DestroyNow(root, false);
            }
            RootList.Clear();
            behaviours.Clear();
            pendingStarts.Clear();
            destroyQueue.Clear();
            nextFrame.Clear();
            Coroutines.Clear();
        }
    }
}
