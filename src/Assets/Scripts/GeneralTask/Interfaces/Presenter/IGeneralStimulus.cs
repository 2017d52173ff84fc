using System;

namespace GeneralTask.Presenter
{
    /// <summary>
    /// Configures the stimulus presentation.
    /// </summary>
    public interface IGeneralStimulusConfig { }

    /// <summary>
    /// Configure and SetPresenter return the stimulus so setup can be chained. presentDone defaults
    /// to null, so Present compiles without a callback.
    /// </summary>
    public interface IGeneralStimulus
    {
        /// <summary>
        /// The presenter associated with this stimulus.
        /// </summary>
        IGeneralPresenter Presenter { get; set; }

        /// <summary>
        /// Configures the stimulus with an <see cref="IGeneralStimulusConfig"/>.
        /// </summary>
        /// <param name="config">The stimulus config.</param>
        IGeneralStimulus Configure(IGeneralStimulusConfig config);

        /// <summary>
        /// Sets the <see cref="IGeneralPresenter"/>  associated with the stimulus.
        /// </summary>
        /// <param name="presenter">The presenter assoicated with the stimulus.</param>
        /// <returns>self</returns>
        IGeneralStimulus SetPresenter(IGeneralPresenter presenter);

        /// <summary>
        /// Presents the stimulus.
        /// </summary>
        /// <param name="presentDone">What to excute when the stimulus is done presenting.</param>
        void Present(Action<IGeneralStimulus> presentDone = null);
    }
}
