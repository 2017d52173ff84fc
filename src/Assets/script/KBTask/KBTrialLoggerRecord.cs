namespace KnowledgeBuilder
{
    /// <summary>A trial's output with the question it answered and the round and difficulty it was asked in.</summary>
    public class KBTrialLoggerRecord : KBGeneralTask.Logger.GeneralTrialLoggerRecord
    {
        /// <summary>
        /// The question this trial answered, kept with its output in the log.
        /// </summary>
        public KBTrialRecord question;
        public int round;
        public int difficulty;
    }
}
