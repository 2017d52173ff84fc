/*
 * Bundles the question source, the image source and the view elements that the quiz task reads
 * through its config.
 */
using UnityEngine;

namespace KnowledgeBuilder
{
    public class KBTaskConfig : KBGeneralTask.Task.IGeneralTaskConfig
    {
        public KBDataSource dataSource;
        public KBImagesDataSource imageSource;
        public KBTrialFeedbackViewElements trialFeedbackViewElements;
        public KBPreTrialFeedbackViewElements preTrialFeedbackViewElements;
        public KBDoneTaskViewElements doneTaskViewElements;
    }

}
