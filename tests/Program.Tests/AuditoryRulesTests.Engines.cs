/*
 * Checks NextStateAfterResponse: only both flags true with the count 2 above the forgiven 1 gives
 * ErrorForcedDelay; an equal count (1, 1) or either flag false gives ITI.
 */
using Xunit;

namespace Program.Tests
{
    // The auditory yes/no engine's decision rule.
    public partial class AuditoryRulesTests
    {
        [Fact]
        public void YesNo_CatchTrialYesBeyondForgivenIsAnError()
        {
            Assert.Equal(YesNoTaskEngine.TaskState.ITI, YesNoTaskEngine.NextStateAfterResponse(false, true, 5, 0));
            Assert.Equal(YesNoTaskEngine.TaskState.ITI, YesNoTaskEngine.NextStateAfterResponse(true, false, 5, 0));
            Assert.Equal(YesNoTaskEngine.TaskState.ITI, YesNoTaskEngine.NextStateAfterResponse(true, true, 1, 1));
            Assert.Equal(YesNoTaskEngine.TaskState.ErrorForcedDelay, YesNoTaskEngine.NextStateAfterResponse(true, true, 2, 1));
        }
    }
}
