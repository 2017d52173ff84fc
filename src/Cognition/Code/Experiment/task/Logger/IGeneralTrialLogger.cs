using System.Collections.Generic;

namespace KBGeneralTask.Logger {

/// <summary>
/// Interface for logging trial records. This logger is adapted to be used by a single trial in a task
/// The trial uses it to start a new record and fill its data
/// All records of a trial are transfered to a summary record logger
/// </summary>
public interface IGeneralTrialLogger {
    /// <summary>
    /// Add trial record
    /// </summary>
    void AddRecord(IGeneralTrialLoggerRecord record);

    /// <summary>
    /// Returns the trial record collection for the trial
    /// </summary>
    List<IGeneralTrialLoggerRecord> TrialRecords();

    /// <summary>
    /// Compress one or more records in a single record.
    /// This is used in tasks made of repeated trials of the same type
    /// </summary>
    void Finalize();
}
}
