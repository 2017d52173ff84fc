namespace KnowledgeBuilder
{
    // Interface to communicate view events back to the task
    public interface IKBPreTrialFeedbackViewDelegate
    {
        // Transition to next task
        void DoneSelected();
    }
}
