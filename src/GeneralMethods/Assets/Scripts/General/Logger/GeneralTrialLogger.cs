/*
 * Collects one record per trial in memory and hands the whole list to RecordsFinalized when
 * Finalize is called. With no handler set, Finalize does nothing.
 */
using System;
using System.Collections.Generic;

namespace GeneralTask.Logger
{
    public class GeneralTrialLogger : IGeneralTrialLogger
    {
        private List<IGeneralTrialLoggerRecord> _trialRecords = null;

        /// <summary>Receives the collected records when the task ends, to write them to its log.</summary>
        public Action<List<IGeneralTrialLoggerRecord>> RecordsFinalized { get; set; }

        public void AddRecord(IGeneralTrialLoggerRecord record)
        {
            // The list is created on the first record, so before any AddRecord both TrialRecords
            // and Finalize give null rather than an empty list.
            if (_trialRecords == null) { _trialRecords = new List<IGeneralTrialLoggerRecord> { }; }
            _trialRecords.Add(record);
        }

        public List<IGeneralTrialLoggerRecord> TrialRecords()
        {
            // Returns the live list, so changes made by the caller affect the records held here.
            return _trialRecords;
        }

        public virtual void Finalize()
        {
            RecordsFinalized?.Invoke(TrialRecords());
        }
    }
}
