using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Represents the interactive square that can be clicked and dragged around the outside of the dial.
/// </summary>
public class DialKnob : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler, IDragHandler, IEndDragHandler
{
    /// <summary>
    /// The location of dragging
    /// </summary>
    private Vector3 dragPosition;

    /// <summary>
    /// The knob's RectTransform
    /// </summary>
    private RectTransform rt;

    /// <summary>
    /// The dial's RectTransform
    /// </summary>
    private RectTransform dialTransform;

    /// <summary>
    /// Represents if the dial is actively being dragged
    /// </summary>
    private bool dragging;

    /// <summary>
    /// Controlling Panel so that the knob can notify the dial when dragging stops and starts
    /// </summary>
    private TaskDial taskDial;

    /// <summary>
    /// The center of the dial in screen coordinates
    /// </summary>
    private Vector3 screenCenter;

    /// <summary>
    /// Initializes the knob, linking it to the TaskDial.
    /// </summary>
    /// <param name="taskDial">
    /// The TaskDial
    /// </param>
    public void Initialize(TaskDial taskDial)
    {
        rt = GetComponent<RectTransform>();
        this.taskDial = taskDial;
        dialTransform = taskDial.GetComponent<RectTransform>();
        dragging = false;
    }

    void IEndDragHandler.OnEndDrag(PointerEventData eventData)
    {
        // NOT USED
    }

    void IDragHandler.OnDrag(PointerEventData eventData)
    {
        // Only the pointer position is stored here; the rotation is read through GetDeltaAngle.
        dragPosition = eventData.position;
    }

    void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
    {
        // NOT USED
    }

    void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
    {
        dragging = true;
        // The dial centre is captured at press time and is used for the rest of the drag.
        screenCenter = dialTransform.position;
        dragPosition = eventData.position;
        taskDial.NotifyDraggingStarted();
    }

    void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
    {
        // The guard ensures NotifyDraggingStopped only follows a matching NotifyDraggingStarted.
        if (dragging)
        {
            dragging = false;
            taskDial.NotifyDraggingStopped();
        }
    }

    /// <summary>
    /// Returns signed degrees in [-180, 180] from the knob to the pointer around the dial centre.
    /// Because the axis is Vector3.back, clockwise on screen is positive: a knob at (100, 0) and a
    /// pointer at (0, -100) relative to the centre give +90.
    /// </summary>
    public double GetDeltaAngle()
    {
        // calculate vector to the knob, from the center of the dial
        Vector3 vectorToKnob = rt.position - screenCenter;

        // calculate vector to the drag position, from the center of the dial
        Vector3 vectorToDrag = dragPosition - screenCenter;

        // calculate the angle between them
        return Vector3.SignedAngle(vectorToKnob, vectorToDrag, Vector3.back);
    }
}
