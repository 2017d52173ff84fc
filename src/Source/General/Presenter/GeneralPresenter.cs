/*
 * Picks an affordance and presents it, then reports done to its own callback when the affordance
 * reports done. The affordance is chosen from a selector function first, then from a selector
 * delegate, and last from the fixed Affordance, so the current choice can be computed at the
 * moment of presentation.
 */
using System;

namespace GeneralTask.Presenter
{

    public class GeneralPresenter : IGeneralPresenter
    {
        public IGeneralAffordance Affordance { get; set; }
        public Func<IGeneralAffordance> AffordanceSelector { get; private set; }
        public IAffordanceSelectorDelegate AffordanceSelectorDelegate { get; private set; }
        protected Action<IGeneralPresenter> _presentdone = null;

        public virtual IGeneralPresenter Configure(IGeneralPresenterConfig config)
        {
            return this;
        }
    
        private IGeneralAffordance UseAffordance()
        {
            // For example, when both a function and a delegate are set, the function wins and the
            // delegate is never asked.
            if (AffordanceSelector != null)
            {
                return AffordanceSelector();
            }
            if (AffordanceSelectorDelegate != null)
            {
                return AffordanceSelectorDelegate.SelectAffordance(this);
            }
            return Affordance;
        }

        public virtual void Present(Action<IGeneralPresenter> presentDone = null)
        {
            _presentdone = presentDone;
            IGeneralAffordance affordance = UseAffordance();
            // With no affordance, Present returns without calling presentDone, so whoever waits on
            // it does not continue.
            if (affordance != null)
            {
                affordance.Present(PresentAffordanceDone);
            }
        }

        protected virtual void PresentAffordanceDone(IGeneralAffordance affordance)
        {
            if (_presentdone != null) { _presentdone(this); }
        }

        public IGeneralPresenter SetAffordance(IGeneralAffordance affordance)
        {
            Affordance = affordance;
            return this;
        }

        public IGeneralPresenter SetAffordanceSelectorDelegate(IAffordanceSelectorDelegate affordanceSelectorDelegate)
        {
            AffordanceSelectorDelegate = affordanceSelectorDelegate;
            return this;
        }

        public IGeneralPresenter SetAffordanceSelector(Func<IGeneralAffordance> affordanceSelector)
        {
            AffordanceSelector = affordanceSelector;
            return this;
        }
    }
}
