/*
 * Makes a UI object a drop target that disappears when a tool of the matching type is dropped on
 * it. SetDistractionType looks up the required tool type in a dictionary. OnDrop compares the
 * dragged object's Tool type against it, snaps the tool onto the distraction, pops the shared
 * DistractionTaskEngine.distractionObjects stack and destroys this object. Start checks the type
 * only once, so the wrench animation starts only if SetDistractionType chose the wrench before
 * Start ran.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class Distraction : MonoBehaviour, IDropHandler
{
    public enum DistractionType
    {
        DistractionWrench,
        DistractionSpray,
        DistractionJumper,
        DistractionScrewdriver,
        MAX
    }

    /// <summary>
    /// MAX marks an unset type; until SetDistractionType runs, only a tool reporting MAX matches.
    /// </summary>
    Tool.ToolType repairToolType = Tool.ToolType.MAX;
    DistractionType repairDistractionType = DistractionType.MAX;

    // Dictionary which store the distraction type and the tool type.
    Dictionary<DistractionType, Tool.ToolType> distractionToToolDictionary = new Dictionary<DistractionType, Tool.ToolType>
    {
        { DistractionType.DistractionWrench, Tool.ToolType.Wrench },
        { DistractionType.DistractionSpray, Tool.ToolType.Spray },
        { DistractionType.MAX, Tool.ToolType.MAX }
    };

    void Start()
    {
        // Animate the wrench sprite.
        if (repairToolType == Tool.ToolType.Wrench) {
            StartCoroutine(AnimateDistractionTypeWrench());
        }
    }

    /// <summary>
    /// Apply the specified distraction type on this distraction, and update the tool type accordingly.
    /// </summary>
    public void SetDistractionType (DistractionType newDistractionType)
    {
        repairDistractionType = newDistractionType;
        // The repair tool always comes from this dictionary, so the distraction and tool types
        // stay paired.
        repairToolType = distractionToToolDictionary[newDistractionType];
    }

    /// <summary>
    /// Oscilates the wrench 
    /// </summary>
    IEnumerator AnimateDistractionTypeWrench()
    {
        float animationStep = 0;
        float rotationFactor = 5f;

        // Expects child 0 to be the handle and that handle's child 0 to be the pivot it swings
        // around.
        var handleTransform = transform.GetChild(0);
        var handlePivotTransform = handleTransform.GetChild(0);

        while (animationStep < (1.5))
        {
            if(animationStep < 0.75)
            {
                // The step per frame is rotationFactor times the elapsed time, so each half-swing
                // speeds up as it goes.
                handleTransform.RotateAround(handlePivotTransform.position, Vector3.up, rotationFactor * animationStep );
            }
            if ((animationStep >= 0.75) && (animationStep < 1.5))
            {
                handleTransform.RotateAround(handlePivotTransform.position, Vector3.down, rotationFactor * animationStep );
            }

            if(animationStep >= 1.45)
            {
                // Resetting at 1.45 restarts the swing cycle before the 1.5 loop bound.
                animationStep = 0f;
            }

            animationStep += Time.deltaTime;
            // Waiting for end of frame advances the animation once per frame.
            yield return new WaitForEndOfFrame();
        }
    }

    public void OnDrop(PointerEventData eventData)
    {
        if (eventData.pointerDrag != null && eventData.pointerDrag.GetComponent<Tool>().GetToolType() == repairToolType) 
        {
            // Place the tool below the distraction to avoid the tool getting out of the screen.
            eventData.pointerDrag.GetComponent<RectTransform>().anchoredPosition = GetComponent<RectTransform>().anchoredPosition;
            eventData.pointerDrag.GetComponent<Transform>().position = GetComponent<Transform>().position;

            DistractionTaskEngine.distractionObjects.Pop();
            
            Destroy(transform.gameObject);
            Debug.Log("Distraction Despawned");
        }
    }
}
