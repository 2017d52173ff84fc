namespace GeneralTask.Logger
{
    /// <summary>
    /// The task-level results that an <see cref="IGeneralTaskAccumulator"/> has accumulated.
    /// </summary>
    public interface IGeneralTaskAccumulatorOutput
    {
    }
}
