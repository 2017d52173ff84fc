using System.Collections.Generic;

namespace GeneralTask.Logger
{
    /// <summary>
    /// Contains values to be stored as the record by an
    /// <see cref="IGeneralTrialLogger"/>.
    /// </summary>
    public interface IGeneralTrialLoggerRecord { }

    /// <summary>
    /// Stores results of a trial.
    /// </summary>
    public interface IGeneralTrialLogger
    {
        /// <summary>
        /// Stores the record.
        /// </summary>
        /// <param name="record">Record to store</param>
        void AddRecord(IGeneralTrialLoggerRecord record);

        /// <summary>
        /// Gets all of stored records.
        /// </summary>
        /// <returns>All of the stored logger records</returns>
        List<IGeneralTrialLoggerRecord> TrialRecords();

        /// <summary>
        /// Commits any necessary updates to file when LoggerPop is called.
        /// </summary>
        void Finalize();
    }
}
