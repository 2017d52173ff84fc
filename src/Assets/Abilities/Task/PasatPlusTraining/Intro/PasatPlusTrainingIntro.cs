/*
 * Presents the intro through its view: Present stores the callback, activates the view's object
 * and passes the callback on, so the view invokes it when start is tapped. A view must be set, by
 * the constructor or SetView, before Present.
 */
using System;
using GeneralTask.Trial;
using UnityEngine;

namespace PasatPlusTraining
{
	public class PasatPlusTrainingIntro
    {
        private PasatPlusTrainingIntroView _view;
        private Action _introDone;

        public PasatPlusTrainingIntro(PasatPlusTrainingIntroView view = null)
        {
	        SetView(view);
        }
        
        public void SetView(PasatPlusTrainingIntroView view)
        {
	        _view = view;
        }

		public void Present(Action introDone)
		{
			_introDone = introDone;
            _view.gameObject.SetActive(true);
            _view.Present(introDone);
		}
    }
}
