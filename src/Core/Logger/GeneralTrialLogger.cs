/*
 * Collects trial records in memory. On Finalize it hands the whole list to the RecordsFinalized
 * callback, if one is set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace KBGeneralTask.Logger
{
    public class GeneralTrialLogger : IGeneralTrialLogger
    {
        private List<IGeneralTrialLoggerRecord> _trialRecords;

        /// <summary>Receives the collected records when the task ends, to write them to its log.</summary>
        public Action<List<IGeneralTrialLoggerRecord>> RecordsFinalized { get; set; }


        public void AddRecord(IGeneralTrialLoggerRecord record)
        {
            // The list is created lazily, so TrialRecords returns null until the first record
            // arrives, and a Finalize with no records passes null.
            if(_trialRecords == null)
            {
                _trialRecords = new List<IGeneralTrialLoggerRecord>();
            }
            _trialRecords.Add(record);
        }

        public List<IGeneralTrialLoggerRecord> TrialRecords()
        {
            return _trialRecords;
        }

        // Specify destination for finalized output
        public virtual void Finalize()
        {
            // Records are not cleared, so a second Finalize passes the same list again, including
            // the earlier records.
            RecordsFinalized?.Invoke(TrialRecords());
        }
    }

    public class GeneralTrialLoggerRecord : IGeneralTrialLoggerRecord
    {
        public Trial.IGeneralTrialOutput trialOutput;
    }
}
