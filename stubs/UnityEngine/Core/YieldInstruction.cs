// Stand-in for UnityEngine.YieldInstruction, WaitForSeconds and WaitForEndOfFrame (Unity engine): what a coroutine yields to wait.
namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    // Waits for the given seconds of scaled (simulated) time.
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    // Resumes at the end of the current frame, after the updates and the other coroutines.
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }
}
