using System;
using GeneralTask.Logger;
using GeneralTask.Presenter;
using GeneralTask.Response;

namespace GeneralTask.Trial
{
    /// <summary>
    /// Unlike the empty marker configs elsewhere, this config has members: the stimulus and
    /// response configs, passed together to a trial's Configure.
    /// </summary>
    public interface ITrialConfig
    {
        /// <summary>
        /// Same type that IGeneralStimulus.Configure accepts.
        /// </summary>
        IGeneralStimulusConfig StimulusConfig { get; set; }
        /// <summary>
        /// Same type that IGeneralResponse.Configure accepts.
        /// </summary>
        IGeneralResponseConfig ResponseConfig { get; set; }
    }

    /// <summary>
    /// The trialController containing the data from a single trial.
    /// </summary>
    public interface IGeneralTrialOutput
    {
    }

    /// <summary>
    /// Interface to display feedback about the trial (such as correct/incorrect audio,
    /// audio feedback, etc.).
    /// </summary>
    public interface ITrialFeedback
    {
        /// <summary>
        /// Presents feedback to the user based on the feedback properties.
        /// </summary>
        void PresentTrialFeedback(ITrialFeedbackProperties properties, Action<ITrialFeedback> done);
    }

    /// <summary>
    /// An interface specificying a trialController controller.
    /// Contains the required methods to initialize and run a trialController.
    /// </summary>
    public interface IGeneralTrial
    {
        /// <summary>
        /// The current stimulus associated with this trial.
        /// </summary>
        IGeneralStimulus Stimulus { get; set; }

        /// <summary>
        /// The current response associated with this trial.
        /// </summary>
        IGeneralResponse Response { get; set; }

        /// <summary>
        /// Configures the trial with an <see cref="ITrialConfig"/>.
        /// </summary>
        /// <param name="config">Configuration params of the response.</param>
        IGeneralTrial Configure(ITrialConfig config);

        /// <summary>
        /// Sets the stimulus affordance associated with the trial.
        /// </summary>
        /// <param name="stimulusAffordance">The affordance of the stimulus.</param>
        /// <returns>self</returns>
        IGeneralTrial SetStimulusAffordance(IGeneralAffordance stimulusAffordance);

        /// <summary>
        /// Sets the stimulus for the trial to use when Trial.Run is called.
        /// </summary>
        /// <param name="stimulus">The stimulus for the trial.</param>
        /// <returns>self</returns>
        IGeneralTrial SetStimulus(IGeneralStimulus stimulus);

        /// <summary>
        /// Sets the response for the trial to use when Trial.Run is called.
        /// </summary>
        /// <param name="response">The response for the trial.</param>
        /// <returns>self</returns>
        IGeneralTrial SetResponse(IGeneralResponse response);

        /// <summary>
        /// Starts the trial, presenting the stimulus and response of the
        /// trial to the user.
        /// 
        /// This method kicks observers with lifecycle events at the beginning
        /// and the end.
        /// </summary>
        /// <param name="trialDone">The block to execute once the trial completes.</param>
        void Run(Action<IGeneralTrialOutput> trialDone);
    }
}
