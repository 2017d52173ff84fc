namespace GeneralTask.Logger
{
    /// <summary>
    /// Contains values to be stored as the record by an
    /// <see cref="IGeneralSummaryLogger"/>.
    /// </summary>
    public interface IGeneralSummaryLoggerRecord { }

    /// <summary>
    /// Stores a single record relating to the task as a whole.
    /// </summary>
    public interface IGeneralSummaryLogger
    {
        /// <summary>
        /// Stores the record.
        /// </summary>
        /// <param name="summaryLoggerRecord">Record to store</param>
        void Finalize(IGeneralSummaryLoggerRecord summaryLoggerRecord);
    }
}
