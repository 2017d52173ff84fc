using KBGeneralTask.Presenter;
using KBGeneralTask.Response;
using System;

namespace KBGeneralTask.Trial {

/// <summary>
/// A general trial is the grouping of a stimulus and a response, used to generate an output of type IGeneralTrialOutput.<br/>
/// The interface allows uncoupling the output from the implementation of stimulus and response
/// </summary>
public interface IGeneralTrial {

        /// <summary>
        /// Stimulus to be presented in this trial
        /// </summary>
        IGeneralStimulus Stimulus {
                // Settable directly or through SetStimulus. The Set methods return the trial so
                // they chain after Configure. The stimulus affordance is set separately, through
                // SetStimulusAffordance.
                get; set;
        }

        /// <summary>
        /// Response collector for the subject response in this trial
        /// </summary>
        IGeneralResponse Response {
                // Settable directly or through SetResponse. Run returns void, so the
                // IGeneralTrialOutput reaches the caller only through trialDone, which has no
                // default.
                get; set;
        }

        /// <summary>
        /// Configures the trial using the given configuration and returns self
        /// </summary>
        IGeneralTrial Configure(ITrialConfig config);

        /// <summary>
        /// Sets the stimulus input affordance. Usually set by the presenter
        /// </summary>
        IGeneralTrial SetStimulusAffordance(IGeneralAffordance stimulusAffordance);

        /// <summary>
        /// Sets the stimulus to be presented in this trial
        /// </summary>
        IGeneralTrial SetStimulus(IGeneralStimulus stimulus);

        /// <summary>
        /// Sets the response collector to be used in this trial
        /// </summary>
        IGeneralTrial SetResponse(IGeneralResponse response);

        /// <summary>
        /// Runs the trial. Calls back when done with<br/>
        /// the output structure filled in<br/>
        /// </summary>
        void Run(Action<IGeneralTrialOutput> trialDone);
}
}
