using RALNOFEN.Audio;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class NumberLine : MonoBehaviour
{

    [SerializeField]
    RectTransform imageBorderRT;
    [SerializeField]
    NumberLineMark mark;
    [SerializeField]
    TMP_Text lowerBoundLabel;
    [SerializeField]
    TMP_Text upperBoundLabel;

    Canvas canvas;

    RectTransform rt;

    float selectedDropSpot=0;
    float lineDistanceToCorrectSpot=0;

    NumberLineMark selectedMark;
    NumberLineMark correctMark;

    public bool HasBeenDroppedOn { get; set; } = false;

    public float Selection { get; private set; } = -1;
    public int UpperBound { get; private set; } = 100;
    public int LowerBound { get; private set; } = 0;

    // Method finds canvas to refer to recttransform and scale factor
    void Start()
    {
        // The root canvas's scaleFactor turns screen x positions into canvas units in SubmitDrop.
        canvas = GetComponentInParent<Canvas>().rootCanvas;
        rt = GetComponent<RectTransform>();
    }

    // Method sets the bounds of the number line and labels
    public void SetBounds(int lowerBound, int upperBound)
    {
        LowerBound = lowerBound;
        lowerBoundLabel.text = lowerBound.ToString();

        UpperBound = upperBound;
        upperBoundLabel.text = upperBound.ToString();
    }

    // Method puts a mark at selected point on number line
    public void SubmitDrop(Transform draggedTransform)
    {
        selectedDropSpot = draggedTransform.position.x / canvas.scaleFactor;    // Scale factors are that way that only works for full screen, not general solution fits all
        float leftBorderOfLine = transform.position.x/ canvas.scaleFactor;
        // The line's own position is taken as its left end, so the pivot must sit there for
        // distances to match the marks.
        float selectedLineDistance = selectedDropSpot - leftBorderOfLine;

        selectedMark = Instantiate(mark, transform);
        selectedMark.transform.localPosition = new Vector3(selectedLineDistance,0,0);

        // Uses the distance from the last SetCorrectAnswer. If that was never called, the mark
        // lands at the left end.
        correctMark = Instantiate(mark, transform);
        correctMark.transform.localPosition = new Vector3(lineDistanceToCorrectSpot, 0, 0);

        // With bounds 0–100, width 800 and a drop 200 units from the left, Selection is 25. It is
        // not clamped, so a drop outside the line gives a value outside the bounds.
        Selection = LowerBound + selectedLineDistance * (UpperBound - LowerBound) / GetComponent<RectTransform>().rect.width;
    }

    // Method computes how far along the line the correct answer lies
    public void SetCorrectAnswer(float answer)
    {
        float lineWidth = GetComponent<RectTransform>().rect.width;
        // With answer 25 and bounds 0–100 the ratio is 0.25, and on an 800-wide line that is 200.
        // Equal bounds give a float infinity or NaN, not an exception.
        float ratio = (answer - LowerBound) / (UpperBound - LowerBound);
        lineDistanceToCorrectSpot = ratio * lineWidth;
    }

    // Method waits a bit before removing the marks
    public void ClearMarksAfterWait(float waitTime)
    {
        // The local coroutine captures waitTime. It stops if this object is disabled before the
        // wait ends.
        StartCoroutine(RemoveMarksRoutine());

        IEnumerator<object> RemoveMarksRoutine()
        {
            yield return new WaitForSeconds(waitTime);
            ClearMarks();
        }
    }

    // Method clears the marks on the number line
    public void ClearMarks()
    {
        if (selectedMark != null)
        {
            Destroy(selectedMark.gameObject);
        }
        if (correctMark != null)
        {
            Destroy(correctMark.gameObject);
        }
    }

    // Method clears values to reset for a new round
    public void Clear()
    {
        // Marks and Selection are left as they are; clear marks separately.
        selectedDropSpot = 0;
        lineDistanceToCorrectSpot = 0;
        HasBeenDroppedOn = false;
    }

    // Method gets border of the number line
    public float GetRectTransformTopBorder()
    {
        // These borders assume the border image's pivot is centered.
        return imageBorderRT.position.y + (imageBorderRT.rect.height / 2);
    }

    // Method gets border of the number line
    public float GetRectTransformLeftBorder()
    {
        return imageBorderRT.position.x - (imageBorderRT.rect.width / 2);
    }

    // Method gets border of the number line
    public float GetRectTransformRightBorder()
    {
        return imageBorderRT.position.x + (imageBorderRT.rect.width / 2);
    }
}
