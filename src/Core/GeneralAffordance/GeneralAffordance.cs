/*
 * Base affordance that stores its elements, config and event handler for subclasses. Its Present
 * finishes at once by invoking the completion callback with itself. Subclasses that need time can
 * override Present or PresentDone and invoke the stored callback later.
 */
using System;
using UnityEngine;

namespace KBGeneralTask
{

    public class GeneralAffordance : IGeneralAffordance
    {
        protected IGeneralAffordanceElements Elements { get; private set; }
        protected IGeneralAffordanceConfig Config { get; private set; }
        protected Action<IGeneralAffordance> AffordanceEventHandler { get; private set; }

        protected Action<IGeneralAffordance> _presentDone;

        /// <summary>
        /// Configure and SetConfig both replace Config; only Configure can be overridden.
        /// </summary>
        public virtual IGeneralAffordance Configure(IGeneralAffordanceConfig config)
        {
            Config = config;
            return this;
        }

        public virtual void Present(Action<IGeneralAffordance> presentDone = null)
        {
            // Stored so that an override of PresentDone can call it later. Null is allowed and
            // skips the callback.
            _presentDone = presentDone;
            PresentDone();
        }

        protected virtual void PresentDone()
        {
            _presentDone?.Invoke(this);
        }


        public IGeneralAffordance SetElements(IGeneralAffordanceElements affordanceElements)
        {
            Debug.Log(String.Format("[GeneralAffordance] SetElements: {0}\n",affordanceElements));
            Elements = affordanceElements;
            return this;
        }

        public IGeneralAffordance SetConfig(IGeneralAffordanceConfig config)
        {
            Config = config;
            return this;
        }

        public IGeneralAffordance SetEventHandler(Action<IGeneralAffordance> eventHandler)
        {
            AffordanceEventHandler = eventHandler;
            return this;
        }
    }

}
