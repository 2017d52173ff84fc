namespace KBGeneralTask.Task
{
    /// <summary>
    /// Specifies parameters for an <see cref="IGeneralTaskController"/>.
    /// </summary>
    public interface IGeneralTaskConfig
    {
    }
}
