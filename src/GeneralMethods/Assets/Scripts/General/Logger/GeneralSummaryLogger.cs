/*
 * Base summary logger whose virtual Finalize ignores the record it receives.
 */
namespace GeneralTask.Logger
{
    public class GeneralSummaryLogger : IGeneralSummaryLogger
    {
        public virtual void Finalize(IGeneralSummaryLoggerRecord summaryLoggerRecord)
        {
        }
    }
}
