namespace KBGeneralTask.Trial
{
    /// <summary>
    /// Describes the feedback that an <see cref="ITrialFeedback"/> presents after a trial.
    /// </summary>
    public interface ITrialFeedbackProperties
    {
    }
}
