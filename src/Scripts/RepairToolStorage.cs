/*
 * Acts as the drop target on the pipe and checks a dragged tool against the distraction engine's
 * required tool. Tool.OnBeginDrag records the tool's type here, and OnDrop reports a solve or a
 * miss, then snaps the dropped object onto this target.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class RepairPipe : MonoBehaviour, IDropHandler
{
    [Header("Distraction Task Engine")]
    [SerializeField] DistractionTaskEngine distractionTaskEngine;

    /// <summary>
    /// MAX until a drag begins, so a drop with no recorded tool never matches a drawn Wrench or
    /// Spray.
    /// </summary>
    Tool.ToolType repairToolType = Tool.ToolType.MAX;
    public Tool.ToolType currentToolType = Tool.ToolType.MAX;

    public void SetRepairToolType(Tool.ToolType newRepairToolType)
    {
        repairToolType = newRepairToolType;
        currentToolType = newRepairToolType;
    }

    public void OnDrop(PointerEventData eventData)
    {
        // Drops with no dragged object are ignored.
        if (eventData.pointerDrag != null)
        {
            if (repairToolType == distractionTaskEngine.currentRandToolType)
            {
                //Play success animation
                distractionTaskEngine.SolvedDistraction();
            }
            else
            {
                distractionTaskEngine.MissedDistraction();
            }
            eventData.pointerDrag.GetComponent<RectTransform>().anchoredPosition = GetComponent<RectTransform>().anchoredPosition;
            eventData.pointerDrag.GetComponent<Transform>().position = GetComponent<Transform>().position;
        }
    }
}
