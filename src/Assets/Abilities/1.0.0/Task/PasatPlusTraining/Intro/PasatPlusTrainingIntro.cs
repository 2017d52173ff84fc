using System;
using GeneralTask.Keeby;
using GeneralTask.Trial;
using GeneralTask.Trial.Stimulus;
using GeneralTask.Trial.Stimulus.Answer;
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
