namespace KnowledgeBuilder
{
    // Interface to communicate events from the Tutorial
    public interface IKBTutorialViewDelegate
    {
        // Tutorial is done and should transition into the next task
        void DoneSelected();
    }
}
