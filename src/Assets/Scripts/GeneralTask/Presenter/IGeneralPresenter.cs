using System;
using UnityEngine;

namespace GeneralTask.Presenter
{
    /// <summary>
    /// Specifies optional presenter parameters for <see cref="IGeneralPresenter"/>.
    /// </summary>
    public interface IGeneralPresenterConfig { }

    /// <summary>
    /// Affordances can be chosen two ways: through an IAffordanceSelectorDelegate, which is asked
    /// with the requester, or through a parameterless Func. This interface does not say which
    /// applies when both are set. Present expects Affordance to be set already, and its callback is
    /// optional.
    /// </summary>
    public interface IGeneralPresenter
    {
        /// <summary>
        /// The affordance currently associated with this presenter.
        /// </summary>
        IGeneralAffordance Affordance { get; set; }

        /// <summary>
        /// Configures the presenter with an <see cref="IGeneralPresenterConfig"/>.
        /// </summary>
        /// <param name="config">Config for the presenter.</param>
        IGeneralPresenter Configure(IGeneralPresenterConfig config);

        /// <summary>
        /// Sets the affordance associated with the calling object.
        /// </summary>
        /// <param name="affordance">The affordance associated with the calling object.</param>
        /// <returns>self</returns>
        IGeneralPresenter SetAffordance(IGeneralAffordance affordance);

        /// <summary>
        /// Sets how the presenter selects affordances.
        /// </summary>
        /// <param name="affordanceSelectorDelegate">The delegate responsible for selecting affordances.</param>
        /// <returns>self</returns>
        IGeneralPresenter SetAffordanceSelectorDelegate(IAffordanceSelectorDelegate affordanceSelectorDelegate);

        /// <summary>
        /// Sets how the presenter selects affordances.
        /// </summary>
        /// <param name="affordanceSelector">The delegate responsible for selecting affordances.</param>
        /// <returns>self</returns>
        IGeneralPresenter SetAffordanceSelector(Func<IGeneralAffordance> affordanceSelector);

        /// <summary>
        /// Presents the configured affordance to the user.
        /// The presenter.Affordance is assumed to be present before calling this function.
        /// </summary>
        void Present(Action<IGeneralPresenter> presentDone = null);
    }
}
