/*
 * Makes a tool icon draggable on a canvas and records its type on the repair pipe when a drag
 * begins, so the pipe can judge the later drop.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class Tool : MonoBehaviour, IDragHandler, IDropHandler, IBeginDragHandler, IEndDragHandler
{
    public enum ToolType
    {
        Wrench, Spray,
        MAX
    }

    [Header("Repair Pipe Script")]
    [SerializeField] RepairPipe repairPipeScript;

    [Header("Canvas")]
    [SerializeField] Canvas canvas;

    /// <summary>
    /// MAX until SetToolType runs; DistractionTaskEngine assigns Wrench or Spray.
    /// </summary>
    ToolType currentToolType = ToolType.MAX;

    public void SetToolType(ToolType toolType)
    {
        currentToolType = toolType;
    }

    public ToolType GetToolType()
    {
        return currentToolType;
    }

    public void OnDrag(PointerEventData eventData)
    {
        // The pointer delta is in screen pixels, and dividing by the canvas scale converts it to
        // canvas units; for example, a 10 pixel move at scale 2 moves the tool 5 units.
        GetComponent<RectTransform>().anchoredPosition += eventData.delta / canvas.scaleFactor;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        GetComponent<CanvasGroup>().alpha = 0.55f;
        // Turning off raycast blocking lets the drop reach the target under the tool instead of
        // the tool itself.
        GetComponent<CanvasGroup>().blocksRaycasts = false;

        repairPipeScript.SetRepairToolType(currentToolType);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        GetComponent<CanvasGroup>().alpha = 1f;
        GetComponent<CanvasGroup>().blocksRaycasts = true;
    }

    public void OnDrop(PointerEventData eventData) { /*Do nothing*/}

}
