// Host hook (not part of Unity): pointer and keyboard actions that the host program and tests perform on UI objects,
// standing in for a user's touches. Handlers are found as Unity's ExecuteEvents does: the nearest object from the
// target upwards with an active, enabled component implementing the handler interface; all such components on that
// object get the event; an exception in a handler is logged, as ExecuteEvents does. The handlers run with the frame
// loop's SynchronizationContext current, so that 'async void' handlers continue on the frame loop. An object receives pointer input only when it is active in the hierarchy and no enabled
// CanvasGroup on it or above it has blocksRaycasts == false. A click, hold or drag also presses the polled pointer (Input); a click's release comes a frame after its press, a hold's after its time. Each action returns whether it reached the object.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public static class HostInput
    {
        // How far a dragging finger moves in a frame.
        private const float DragPixelsPerFrame = 20f;

        // A pointer down on the target (pointer id 0, at the centre of its rect), then, a frame later, the pointer up and
        // click: as in Unity, where a click comes with the release, code that polls Input sees the press before the click.
        public static bool Click(GameObject target)
        {
            return Press(target, Player.Step);
        }

        // A pointer down on the target held for the given seconds of frames, then the pointer up and the click.
        public static bool Hold(GameObject target, float seconds)
        {
            return Press(target, () => Player.Run(seconds));
        }

        private static bool Press(GameObject target, Action held)
        {
            if (!ReceivesRaycasts(target))
            {
                return false;
            }
            PointerEventData data = null;
            GameObject pressed = FrameSynchronizationContext.Instance.Within(() =>
            {
                data = NewPointer(target);
                Input.PressPointer(data.position);
                return ExecuteHierarchy<IPointerDownHandler>(target, h => h.OnPointerDown(data));
            });
            held();
            return FrameSynchronizationContext.Instance.Within(() =>
            {
                GameObject clickHandler = GetEventHandler<IPointerClickHandler>(target);
                Execute<IPointerUpHandler>(pressed ?? clickHandler, h => h.OnPointerUp(data));
                Execute<IPointerClickHandler>(clickHandler, h => h.OnPointerClick(data));
                return pressed != null || clickHandler != null;
            });
        }

        // A press on the target, a drag by delta, and a release where the drop lands (the target itself unless
        // dropTarget is given): begin drag, drag, pointer up, drop, end drag, with pointerDrag = the dragged object.
        public static bool Drag(GameObject target, Vector2 delta, GameObject dropTarget = null)
        {
            return FrameSynchronizationContext.Instance.Within(() => DragNow(target, delta, dropTarget));
        }

        private static bool DragNow(GameObject target, Vector2 delta, GameObject dropTarget)
        {
            if (!ReceivesRaycasts(target))
            {
                return false;
            }
            PointerEventData data = NewPointer(target);
            Input.PressPointer(data.position);
            GameObject pressed = ExecuteHierarchy<IPointerDownHandler>(target, h => h.OnPointerDown(data));
            GameObject dragged = GetEventHandler<IDragHandler>(target);
            data.pointerDrag = dragged;
            Execute<IBeginDragHandler>(dragged, h => h.OnBeginDrag(data));
            data.position += delta;
            data.delta = delta;
            Execute<IDragHandler>(dragged, h => h.OnDrag(data));
            data.delta = Vector2.zero;
            Execute<IPointerUpHandler>(pressed, h => h.OnPointerUp(data));
            GameObject dropOn = dropTarget ?? target;
            if (ReceivesRaycasts(dropOn))
            {
                ExecuteHierarchy<IDropHandler>(dropOn, h => h.OnDrop(data));
            }
            Execute<IEndDragHandler>(dragged, h => h.OnEndDrag(data));
            return pressed != null || dragged != null;
        }

        // A press on the target and a drag onto the other object: the pointer moves a frame at a time, as a finger does, over
        // what lies between, to the other's centre, where it is released and drops (begin drag, drag each frame, pointer
        // up, drop, end drag).
        public static bool DragOnto(GameObject target, GameObject other)
        {
            if (!ReceivesRaycasts(target) || !ReceivesRaycasts(other))
            {
                return false;
            }
            PointerEventData data = null;
            GameObject pressed = null;
            GameObject dragged = null;
            FrameSynchronizationContext.Instance.Within(() =>
            {
                data = NewPointer(target);
                Input.PressPointer(data.position);
                pressed = ExecuteHierarchy<IPointerDownHandler>(target, h => h.OnPointerDown(data));
                dragged = GetEventHandler<IDragHandler>(target);
                data.pointerDrag = dragged;
                Execute<IBeginDragHandler>(dragged, h => h.OnBeginDrag(data));
                return true;
            });
            Vector2 start = data.position;
            Vector2 end = NewPointer(other).position;
            int frames = Math.Max(1, (int)Math.Ceiling((end - start).magnitude / DragPixelsPerFrame));
            for (int frame = 1; frame <= frames; frame++)
            {
                Player.Step();
                Vector2 next = Vector2.Lerp(start, end, (float)frame / frames);
                FrameSynchronizationContext.Instance.Within(() =>
                {
                    data.delta = next - data.position;
                    data.position = next;
                    Execute<IDragHandler>(dragged, h => h.OnDrag(data));
                    return true;
                });
            }
            return FrameSynchronizationContext.Instance.Within(() =>
            {
                data.delta = Vector2.zero;
                Execute<IPointerUpHandler>(pressed, h => h.OnPointerUp(data));
                if (ReceivesRaycasts(other))
                {
                    ExecuteHierarchy<IDropHandler>(other, h => h.OnDrop(data));
                }
                Execute<IEndDragHandler>(dragged, h => h.OnEndDrag(data));
                return pressed != null || dragged != null;
            });
        }

        // Typing into an InputField on (or under) the target: the text is set, then onEndEdit runs as on Enter.
        public static bool Type(GameObject target, string text)
        {
            return FrameSynchronizationContext.Instance.Within(() => TypeNow(target, text));
        }

        private static bool TypeNow(GameObject target, string text)
        {
            InputField field = Find<InputField>(target);
            if (field == null || !field.IsActive() || !field.IsInteractable() || !ReceivesRaycasts(field.gameObject))
            {
                return false;
            }
            field.ActivateInputField();
            field.EndEdit(text);
            return true;
        }

        // Picking the option whose text is `option` in a Dropdown or TMP_Dropdown on (or under) the target.
        public static bool Select(GameObject target, string option)
        {
            return FrameSynchronizationContext.Instance.Within(() => SelectNow(target, option));
        }

        private static bool SelectNow(GameObject target, string option)
        {
            Dropdown dropdown = Find<Dropdown>(target);
            if (dropdown != null && dropdown.IsActive() && dropdown.IsInteractable())
            {
                int index = dropdown.options.FindIndex(o => o.text == option);
                if (index >= 0)
                {
                    dropdown.value = index;
                    return true;
                }
            }
            TMP_Dropdown tmpDropdown = Find<TMP_Dropdown>(target);
            if (tmpDropdown != null && tmpDropdown.IsActive() && tmpDropdown.IsInteractable())
            {
                int index = tmpDropdown.options.FindIndex(o => o.text == option);
                if (index >= 0)
                {
                    tmpDropdown.value = index;
                    return true;
                }
            }
            return false;
        }

        internal static bool ReceivesRaycasts(GameObject target)
        {
            if (target == null || !target.activeInHierarchy)
            {
                return false;
            }
            for (Transform t = target.transform; t != null; t = t.parent)
            {
                foreach (CanvasGroup group in t.gameObject.GetComponents<CanvasGroup>())
                {
                    if (group.enabled && !group.blocksRaycasts)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        private static PointerEventData NewPointer(GameObject target)
        {
            if (EventSystem.current == null)
            {
                new GameObject("EventSystem").AddComponent<EventSystem>();
            }
            Vector2 centre = Vector2.zero;
            if (target.transform is RectTransform rt)
            {
                Vector3[] corners = new Vector3[4];
                rt.GetWorldCorners(corners);
                centre = new Vector2((corners[0].x + corners[2].x) / 2f, (corners[0].y + corners[2].y) / 2f);
            }
            return new PointerEventData(EventSystem.current) { pointerId = 0, position = centre };
        }

        // GetComponents (not GetComponent) so that a placeholder object is not given a component it lacks.
        private static List<T> Handlers<T>(GameObject go) where T : class
        {
            List<T> found = new List<T>();
            foreach (Component c in go.GetComponents<Component>())
            {
                if (c is T handler && (!(c is Behaviour b) || b.isActiveAndEnabled))
                {
                    found.Add(handler);
                }
            }
            return found;
        }

        private static GameObject GetEventHandler<T>(GameObject target) where T : class
        {
            for (Transform t = target != null ? target.transform : null; t != null; t = t.parent)
            {
                if (Handlers<T>(t.gameObject).Count > 0)
                {
                    return t.gameObject;
                }
            }
            return null;
        }

        private static void Execute<T>(GameObject go, Action<T> send) where T : class
        {
            if (go == null)
            {
                return;
            }
            foreach (T handler in Handlers<T>(go))
            {
                try
                {
                    send(handler);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        private static GameObject ExecuteHierarchy<T>(GameObject target, Action<T> send) where T : class
        {
            GameObject handlerObject = GetEventHandler<T>(target);
            Execute(handlerObject, send);
            return handlerObject;
        }

        private static T Find<T>(GameObject target) where T : Component
        {
            if (target == null)
            {
                return null;
            }
            foreach (T own in target.GetComponents<T>())
            {
                return own;
            }
            foreach (T below in target.GetComponentsInChildren<T>())
            {
                return below;
            }
            return null;
        }
    }
}
