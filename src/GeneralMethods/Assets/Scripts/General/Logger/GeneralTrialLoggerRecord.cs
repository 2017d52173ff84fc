/*
 * The per-trial record that the task controller adds to the trial logger.
 */
using GeneralTask.Trial;

namespace GeneralTask.Logger
{
    public class GeneralTrialLoggerRecord : IGeneralTrialLoggerRecord
    {
        public IGeneralTrialOutput trialOutput;
    }
}
