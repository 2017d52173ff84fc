/*
 * A stimulus hands presentation to its presenter and reports done, through PresentDone, once the
 * presenter finishes. Without a presenter, Present only stores the callback, so presentDone is
 * never called and a trial waiting on it never starts its response.
 */
using System;

namespace GeneralTask.Presenter
{
	public class GeneralStimulus : IGeneralStimulus
	{
		public IGeneralPresenter Presenter { get; set; }
		protected Action<IGeneralStimulus> _presentDone = null;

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
			_presentDone = presentDone;
			if (Presenter != null)
			{
				Presenter.Present(PresenterPresentDone);
			}
		}

		protected virtual void PresenterPresentDone(IGeneralPresenter presenter)
		{
			PresentDone();
		}

		protected virtual void PresentDone()
		{
			if (_presentDone != null) { _presentDone(this); }
		}
	}
}
