using System;

namespace GeneralTask.Response
{
    /// <summary>
    /// Specifies options for how the response operates.
    /// </summary>
    public interface IGeneralResponseConfig { }

    /// <summary>
    /// Wraps a responder. Begin reports an IResponseOutput rather than the responder's
    /// IResponderOutput, and its callback has no default value.
    /// </summary>
    public interface IGeneralResponse
    {
        /// <summary>
        /// The responder currently associated with this response.
        /// </summary>
        IGeneralResponder Responder { get; set; }

        /// <summary>
        /// Configures the response with an <see cref="IGeneralResponseConfig"/>.
        /// </summary>
        /// <param name="config">Configuration params of the response.</param>
        IGeneralResponse Configure(IGeneralResponseConfig config);

        /// <summary>
        /// Sets the responder used in the response.
        /// </summary>
        /// <param name="responder">The responder used in the response.</param>
        /// <returns>self</returns>
        IGeneralResponse SetResponder(IGeneralResponder responder);

        /// <summary>
        /// Starts the response which includes any configuration and presentation of the affordances.
        /// </summary>
        void Begin(Action<IResponseOutput> responseReady);
    }
}
