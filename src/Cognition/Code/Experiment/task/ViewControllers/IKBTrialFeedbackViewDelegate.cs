namespace KnowledgeBuilder
{
    // Interface to communicate view events back to the task
    public interface IKBTrialFeedbackViewDelegate
    {
        // Transition to feedback doneness
        void DoneSelected();
    }
}
