using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A card the participant drags: it follows the pointer, and on release goes back to where it started and
/// reports how far (and which way) it was dragged.
/// </summary>
public class Draggable : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    private Action<Vector2> dropCallback;
    private Vector3 startPosition;

    public void InitializeDraggable(Action<Vector2> dropCallback)
    {
        this.dropCallback = dropCallback;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        startPosition = transform.localPosition;
    }

    public void OnDrag(PointerEventData eventData)
    {
        transform.localPosition += (Vector3)eventData.delta;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        Vector2 offset = transform.localPosition - startPosition;
        transform.localPosition = startPosition;
        dropCallback?.Invoke(offset);
    }
}
