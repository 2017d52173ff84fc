using System.Collections.Generic;
using UnityEngine;

namespace KBGeneralTask.Logger
{
    public class GeneralTrialLogger : IGeneralTrialLogger
    {
        private List<IGeneralTrialLoggerRecord> _trialRecords;


        public void AddRecord(IGeneralTrialLoggerRecord record)
        {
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
            return;
        }
    }

    public class GeneralTrialLoggerRecord : IGeneralTrialLoggerRecord
    {
        public Trial.IGeneralTrialOutput trialOutput;
    }
}
