namespace KnowledgeBuilder
{
    // Interface to communicate view events back to the task
    public interface IKBDoneTaskViewDelegate
    {
        // Transition to next task
        void DoneSelected();
    }
}
