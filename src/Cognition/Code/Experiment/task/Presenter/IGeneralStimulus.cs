using System;

namespace KBGeneralTask.Presenter {
/// <summary>
/// Interface to stimulus. It encapsulates the process of stimulation. Different task or stimulus implementations
/// provide different implementations of this interface
/// </summary>
public interface IGeneralStimulus {

        /// <summary>
        /// Presenter to present this stimulus
        /// </summary>
        IGeneralPresenter Presenter {
                // Settable directly or through SetPresenter, which returns the stimulus so it
                // chains after Configure. The Present callback is optional and receives this
                // stimulus.
                get; set;
        }

        /// <summary>
        /// Configures this stimulus. Returns self
        /// </summary>
        IGeneralStimulus Configure(IGeneralStimulusConfig config);

    /// <summary>
    /// Set the presenter to present this stimulus
    /// </summary>
    IGeneralStimulus SetPresenter(IGeneralPresenter presenter);

    /// <summary>
    /// Presents this stimulus
    /// </summary>
    void Present(Action<IGeneralStimulus> presentDone = null);
}
}
