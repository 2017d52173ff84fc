using System;

namespace KBGeneralTask.Presenter {

/// <summary>
/// Generic presenter provides different mechanisms for communication to stimuli
///  The basic mechanism is the affordance. A generic affordance is an interface to a series of presentation mechanisms, without declaring it.<br/>
///  Subsequent classes exploit the communication mechanisms of commercially available devices, in this case the head mounted display.
/// </summary>
public interface IGeneralPresenter {

        /// <summary>
        /// Currently active affordance
        /// </summary>
        IGeneralAffordance Affordance {
                // Settable directly as well as through SetAffordance. Configure and the three Set
                // methods return the presenter itself, so configuration can be chained in one
                // expression, as the IAffordanceSelectorDelegate example does. Present takes an
                // optional callback that receives this presenter when presentation ends.
                get; set;
        }

    /// <summary>
    /// Configures this presenter. Returns self
    /// </summary>
    IGeneralPresenter Configure(IGeneralPresenterConfig config);

    /// <summary>
    /// Set the affordance used to present this stimulus.
    /// </summary>
    IGeneralPresenter SetAffordance(IGeneralAffordance affordance);

    /// <summary>
    /// Set the delegate used to determine which affordance this stimulus presenter should use
    /// </summary>
    IGeneralPresenter SetAffordanceSelectorDelegate(IAffordanceSelectorDelegate affordanceSelectorDelegate);

    /// <summary>
    /// Set callback routine used to retrieve the affordance when a selector delegate is not used<br/>
    /// The affordance selector allows the log to use a common class to select affordances from different stimulus stimulus
    /// presenters. The stimulus presenters don't need to know anything about the selection process
    /// </summary>
    IGeneralPresenter SetAffordanceSelector(Func<IGeneralAffordance> affordanceSelector);

    /// <summary>
    /// Presents this stimulus
    /// </summary>
    void Present(Action<IGeneralPresenter> presentDone = null);
}
}
