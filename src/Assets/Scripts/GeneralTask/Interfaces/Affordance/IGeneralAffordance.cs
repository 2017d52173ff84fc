using System;
using ZENTANOR;
using UnityEngine;

namespace GeneralTask
{
    /// <summary>
    /// Specifies optional affordance parameters for <see cref="IGeneralAffordance"/>.
    /// </summary>
    public interface IGeneralAffordanceElements { }

    /// <summary>
    /// Specifies affordance parameters for stimuli and responders.
    /// </summary>
    public interface IGeneralAffordanceConfig { }

    /// <summary>
    /// IGeneralAffordance contains all elements, config, and behavior for an
    /// internal affordance.
    /// </summary>
    public interface IGeneralAffordance
    {
        /// <summary>
        /// Configures an affordance with an <see cref="IGeneralAffordanceConfig"/>.
        /// </summary>
        /// <param name="config">Config of the affordance.</param>
        /// <returns>self</returns>
        IGeneralAffordance Configure(IGeneralAffordanceConfig config);

        /// <summary>
        /// Sets the elements of the affordance.
        /// </summary>
        /// <param name="affordanceElements">Elements of the affordance.</param>
        /// <returns>self</returns>
        IGeneralAffordance SetElements(IGeneralAffordanceElements affordanceElements);

        /// <summary>
        /// Sets the config of the affordance.
        /// </summary>
        /// <param name="config">Config of the affordance.</param>
        /// <returns>self</returns>
        IGeneralAffordance SetConfig(IGeneralAffordanceConfig config);

        /// <summary>
        /// Sets the event handler for this affordance. There is only a single event handler,
        /// so calling this multiple times replaces the event handler.
        /// </summary>
        /// <param name="eventHandler">The event handler that is called.</param>
        /// <returns>self</returns>
        IGeneralAffordance SetEventHandler(Action<IGeneralAffordance> eventHandler);

        /// <summary>
        /// Presents the current associated affordance to the user.
        /// </summary>
        void Present(Action<IGeneralAffordance> presentDone = null);
    }
}
