namespace Study
{
    /// <summary>
    /// A message element of a study session (<see cref="SessionElementType.Message"/>): a text shown as a timed break
    /// (BatteryManager.RunBreak).
    /// </summary>
    public class MessageSessionElement
    {
        public string message;

        /// <summary>How long the message shows, in seconds.</summary>
        public float timeLimit;

        /// <summary>Whether the session goes on by itself when the time is up.</summary>
        public bool autoProgress;

        /// <summary>Whether the user is kept from skipping the message.</summary>
        public bool preventSkip;
    }
}
