using System;

namespace KBGeneralTask.Trial {

// Interface to the object that presents the trial feedback
public interface ITrialFeedback {
    // Transitions a stimulus and calls back when done
    void PresentTrialFeedback(ITrialFeedbackProperties properties, Action<ITrialFeedback> done);
}
}
