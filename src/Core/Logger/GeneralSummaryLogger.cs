/*
 * Summary logger whose Finalize discards the record unless a subclass overrides it; the record
 * carries the task accumulator's output.
 */
using UnityEngine;

namespace KBGeneralTask.Logger
{
    public class GeneralSummaryLogger : IGeneralSummaryLogger
    {
        // Specify destination for finalized output
        public virtual void Finalize(IGeneralSummaryLoggerRecord summaryLoggerRecord)
        {

        }

    }

    public class GeneralSummaryLoggerRecord : IGeneralSummaryLoggerRecord
    {
        public IGeneralTaskAccumulatorOutput accumulatorOutput;
    }
}
