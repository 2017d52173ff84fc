using System;

namespace GeneralTask.Response
{
    /// <summary>
    /// Specifies options for how the responder operates.
    /// </summary>
    public interface IGeneralResponderConfig { }

    /// <summary>
    /// Unlike Present on stimuli and presenters, Begin has no default for its callback. The
    /// callback receives an IResponderOutput, not the IResponseOutput that IGeneralResponse hands
    /// back.
    /// </summary>
    public interface IGeneralResponder
    {
        /// <summary>
        /// The affordance currently associated with this responder.
        /// </summary>
        IGeneralAffordance Affordance { get; set; }

        /// <summary>
        /// Configures the responder with an <see cref="IGeneralResponderConfig"/>.
        /// </summary>
        /// <param name="config">Configuration params of the responder.</param>
        IGeneralResponder Configure(IGeneralResponderConfig config);

        /// <summary>
        /// Sets the affordance associated with the responder.
        /// </summary>
        /// <param name="responderAffordance">The affordance associated with the responder.</param>
        /// <returns>self</returns>
        IGeneralResponder SetAffordance(IGeneralAffordance responderAffordance);

        /// <summary>
        /// Starts the responder to getting the user's responder.
        /// </summary>
        /// <param name="responderDone">What to excute when the responder is done and ready to create a <see cref="GeneralTask.Logger.IGeneralTrialLoggerRecord"/>.</param>
        void Begin(Action<IResponderOutput> responderDone);
    }
}
