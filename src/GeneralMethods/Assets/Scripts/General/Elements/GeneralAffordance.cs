/*
 * A base affordance that holds its elements, config and event handler through chainable setters.
 * Present stores the callback and reports completion at once, on the same call stack, through
 * PresentDone. Subclasses can override Present or PresentDone to finish later. Configure and
 * SetConfig both just replace Config.
 */
using System;
using UnityEngine;

namespace GeneralTask
{
        public class GeneralAffordance : IGeneralAffordance
        {

                protected IGeneralAffordanceElements Elements { get; private set; }
                protected IGeneralAffordanceConfig Config { get; private set; }
                /// <summary>
                /// This class never invokes the handler. GeneralResponder sets it before presenting
                /// and builds its output each time the handler is called.
                /// </summary>
                protected Action<IGeneralAffordance> AffordanceEventHandler { get; private set; }
                protected Action<IGeneralAffordance> _presentDone = null;

                public virtual IGeneralAffordance Configure(IGeneralAffordanceConfig config)
                {
                        Config = config;
                        return this;
                }

                public virtual void Present(Action<IGeneralAffordance> presentDone = null)
                {
                        _presentDone = presentDone;
                        // Completes at once, so with this base class presentDone has already run
                        // by the time Present returns.
                        PresentDone();
                }

                protected virtual void PresentDone()
                {
                        if (_presentDone != null) { _presentDone(this); }
                }

                public IGeneralAffordance SetElements(IGeneralAffordanceElements affordanceElements)
                {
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
