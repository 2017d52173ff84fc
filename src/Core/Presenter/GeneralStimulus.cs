/*
 * Passes presentation on to its presenter and reports back to its own caller once the presenter
 * finishes, through PresenterPresentDone and then PresentDone. With no presenter set, Present does
 * nothing and the callback is never invoked.
 */
using System;
using UnityEngine;

namespace KBGeneralTask.Presenter
{

    public class GeneralStimulus : IGeneralStimulus
    {
        public IGeneralPresenter Presenter { get; set; }
        protected Action<IGeneralStimulus> _presentDone;

        public virtual IGeneralStimulus Configure(IGeneralStimulusConfig config)
        {
            return this;
        }

        public IGeneralStimulus SetPresenter(IGeneralPresenter presenter)
        {
            this.Presenter = presenter;
            return this;
        }

        public virtual void Present(Action<IGeneralStimulus> presentDone = null)
        {
            Debug.Log(String.Format("[GeneralStimulus] Present: {0}\n",Presenter));
            _presentDone = presentDone;
            Presenter?.Present(PresenterPresentDone);
        }

        /// <summary>
        /// Both steps can be overridden, so a subclass can act after the presenter finishes and
        /// before its caller is told.
        /// </summary>
        protected virtual void PresenterPresentDone(IGeneralPresenter presenter)
        {
            Debug.Log("[GeneralStimulus] PresenterPresentDone\n");
            PresentDone();
        }

        protected virtual void PresentDone()
        {
            _presentDone?.Invoke(this);
        }
    }

}
