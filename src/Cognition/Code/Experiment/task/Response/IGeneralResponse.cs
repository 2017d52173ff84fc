using System;

namespace KBGeneralTask.Response {

/// <summary>
/// Interface for the intermediate class that embodies how a general responder is used in a trial to collect a response from the subject.
/// The intermediate class allows refactoring responders in descending order of generality.
/// </summary>
public interface IGeneralResponse {
        /// <summary>
        /// Responder to obtain the response from the subject
        /// </summary>
        IGeneralResponder Responder {
                // Settable directly or through SetResponder, which returns the response for
                // chaining after Configure. Begin returns void, so the IResponseOutput arrives
                // only through the responseReady callback, which has no default.
                get; set;
        }

        /// <summary>
        /// Configures the response. Returns self
        /// </summary>
        IGeneralResponse Configure(IGeneralResponseConfig config);

        /// <summary>
        /// Set the responder to be used in the task
        /// </summary>
        IGeneralResponse SetResponder(IGeneralResponder responder);

        /// <summary>
        /// Start the response. returns the<br/>
        /// filled response output structure
        /// </summary>
        void Begin(Action<IResponseOutput> responseReady);
}
}
