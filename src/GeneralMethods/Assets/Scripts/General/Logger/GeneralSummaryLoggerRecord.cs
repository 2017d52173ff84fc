/*
 * Record given to the summary logger, holding the accumulator's output when present.
 */
namespace GeneralTask.Logger
{
    public class GeneralSummaryLoggerRecord : IGeneralSummaryLoggerRecord
    {
        public IGeneralTaskAccumulatorOutput accumulatorOutput;
    }
}
