namespace KBGeneralTask.Logger
{
    /// <summary>
    /// Contains values to be stored as the record by an <see cref="IGeneralTrialLogger"/>.
    /// </summary>
    public interface IGeneralTrialLoggerRecord
    {
    }
}
