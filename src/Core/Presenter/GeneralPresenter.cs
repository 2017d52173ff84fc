/*
 * Presents a stimulus by choosing an affordance and presenting it, then reports completion once
 * the affordance calls back. The choice follows a fixed precedence: a selector function wins over
 * a selector delegate, which wins over the directly set Affordance. Once a selector is set,
 * SetAffordance no longer affects what is presented.
 */
using System;
using UnityEngine;

namespace KBGeneralTask.Presenter
{
    public class GeneralPresenter : IGeneralPresenter
    {
        protected Action<IGeneralPresenter> _presentdone;

        public IGeneralAffordance Affordance { get; set; }
        public Func<IGeneralAffordance> AffordanceSelector { get; private set; }
        public IAffordanceSelectorDelegate AffordanceSelectorDelegate { get; private set; }

        public virtual IGeneralPresenter Configure(IGeneralPresenterConfig config)
        {
            return this;
        }

        /// <summary>
        /// Log lines show which of the three sources supplied the affordance.
        /// </summary>
        private IGeneralAffordance UseAffordance()
        {
            if(AffordanceSelector != null)
            {
                Debug.Log("[GeneralPresenter] UseAffordance: has selector\n");
                return AffordanceSelector(); // select new affordance
            }
            else if(AffordanceSelectorDelegate != null)
            {
                Debug.Log("[GeneralPresenter] UseAffordance: has delegate\n");
                return AffordanceSelectorDelegate.SelectAffordance(this);
            }
            else
            {
                Debug.Log(String.Format("[GeneralPresenter] UseAffordance: {0}\n",Affordance));
                return this.Affordance; // use set affordance
            }
        }

        public virtual void Present(Action<IGeneralPresenter> presentDone = null)
        {
            Debug.Log("[GeneralPresenter] Present\n");
            _presentdone = presentDone;
            // If no affordance results, nothing is presented and presentDone is not invoked, so
            // the caller's callback chain does not continue.
            UseAffordance()?.Present(PresentAffordanceDone);
        }

        /// <summary>
        /// An override must invoke _presentdone, or the stimulus and trial above it do not
        /// continue.
        /// </summary>
        protected virtual void PresentAffordanceDone(IGeneralAffordance affordance)
        {
             _presentdone?.Invoke(this);
        }

        /// <summary>
        /// Used only by the fallback path in UseAffordance. GeneralTrial.SetStimulusAffordance
        /// reaches the presenter through this method.
        /// </summary>
        public IGeneralPresenter SetAffordance(IGeneralAffordance affordance)
        {
            this.Affordance = affordance;
            Debug.Log(String.Format("[GeneralPresenter] SetAffordance: {0}\n",this.Affordance));
            return this;
        }

        public IGeneralPresenter 
            SetAffordanceSelectorDelegate(IAffordanceSelectorDelegate affordanceSelectorDelegate)
        {
            this.AffordanceSelectorDelegate = affordanceSelectorDelegate;
            return this;
        }

        public IGeneralPresenter SetAffordanceSelector(Func<IGeneralAffordance> affordanceSelector)
        {
            AffordanceSelector = affordanceSelector;
            return this;
        }
    }

}
