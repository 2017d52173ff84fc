using System;
using UnityEngine;

/// <summary>
/// The dial of the dial task: turned by dragging its knob or by holding a rotate button, it gives the step it
/// points at, from -stepRange to stepRange, one step per <c>rotationsPerStep</c> of a turn (clockwise up).
/// With masked bounds the dial starts at a random turn, so its look doesn't tell where the step lies.
/// </summary>
public class TaskDial : MonoBehaviour
{
    private const double ButtonDegreesPerSecond = 90.0;

    [SerializeField]
    private DialKnob knob = null;

    private double degreesPerStep = 36.0;
    private int stepRange;
    private double angle;
    private double displayOffset;
    private int buttonDirection = 0;
    private bool dragging = false;

    public void Initialize(bool maskBounds, int stepRange, int initialStep, double rotationsPerStep)
    {
        this.stepRange = stepRange;
        degreesPerStep = 360.0 * rotationsPerStep;
        angle = initialStep * degreesPerStep;
        displayOffset = maskBounds ? UnityEngine.Random.Range(0f, 360f) : 0.0;
        knob.Initialize(this);
        ShowAngle();
    }

    public int GetCurrentStep()
    {
        return (int)Math.Round(angle / degreesPerStep);
    }

    public void RotateRightCallback(bool pressed)
    {
        buttonDirection = pressed ? 1 : 0;
    }

    public void RotateLeftCallback(bool pressed)
    {
        buttonDirection = pressed ? -1 : 0;
    }

    public void NotifyDraggingStarted()
    {
        dragging = true;
    }

    public void NotifyDraggingStopped()
    {
        dragging = false;
    }

    private void Update()
    {
        if (dragging)
        {
            Turn(knob.GetDeltaAngle());
        }
        else if (buttonDirection != 0)
        {
            Turn(buttonDirection * ButtonDegreesPerSecond * Time.deltaTime);
        }
    }

    private void Turn(double degrees)
    {
        double limit = stepRange * degreesPerStep;
        angle = Math.Max(-limit, Math.Min(limit, angle + degrees));
        ShowAngle();
    }

    private void ShowAngle()
    {
        transform.localRotation = Quaternion.Euler(0f, 0f, (float)-(angle + displayOffset));
    }
}
