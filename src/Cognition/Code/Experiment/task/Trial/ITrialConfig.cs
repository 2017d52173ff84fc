using KBGeneralTask.Presenter;
using KBGeneralTask.Response;

namespace KBGeneralTask.Trial {

/// <summary>
/// Configuration of a trial: the stimulus and response configurations
/// </summary>
public interface ITrialConfig {

        /// <summary>
        /// Configuration of the stimulus presented in the trial
        /// </summary>
        IGeneralStimulusConfig StimulusConfig {
                // Same type that IGeneralStimulus.Configure takes.
                get; set;
        }

        /// <summary>
        /// Configuration of the response collected in the trial
        /// </summary>
        IGeneralResponseConfig ResponseConfig {
                // Same type that IGeneralResponse.Configure takes.
                get; set;
        }
}
}
