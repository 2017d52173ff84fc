using System.Collections.Generic;

namespace GeneralTask.Logger
{
    public class GeneralTrialLogger : IGeneralTrialLogger
    {
        private List<IGeneralTrialLoggerRecord> _trialRecords = null;

        public void AddRecord(IGeneralTrialLoggerRecord record)
        {
            if (_trialRecords == null) { _trialRecords = new List<IGeneralTrialLoggerRecord> { }; }
            _trialRecords.Add(record);
        }

        public List<IGeneralTrialLoggerRecord> TrialRecords()
        {
            return _trialRecords;
        }

        public virtual void Finalize()
        {
        }
    }
}
