namespace RALNOFEN.Parameters
{
    /// <summary>
    /// The outcome of setting a controlled value to a step: taken, or refused because the step lies outside the
    /// value's bounds.
    /// </summary>
    public enum StepStatus
    {
        Success = 0,
        OutOfBounds
    }
}
