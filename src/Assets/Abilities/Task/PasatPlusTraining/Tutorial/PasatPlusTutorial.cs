/*
 * Runs a fixed scripted tutorial as a chain of callbacks. The first equation is shown, then the
 * view plays a start animation, a slide-and-drop, a replayed start and two meteorite steps. A
 * tutorial feedback screen and an outro follow, after which the done callback receives this
 * tutorial. The steps read their numbers from stimValues at indices 0 to 3, so the list needs at
 * least four entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GeneralTask.Trial;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using ZENTANOR;

namespace PasatPlusTraining
{
	public class PasatPlusTutorial
    {
		private PasatPlusTutorialView view;
		private List<PasatPlusTutorialStimValue> stimValues;
		private TutorialFeedback _tutorialFeedback;

		private int _stepIdx;

		private Action<PasatPlusTutorial> _tutorialDone;

		public PasatPlusTutorial(PasatPlusTutorialConfig config)
		{
			view = config.view;
			stimValues = config.stimValues;
			_tutorialFeedback = config.tutorialFeedback;
		}

		public void Begin(Action<PasatPlusTutorial> tutorialDone)
        {
			_tutorialDone = tutorialDone;
            StartTutorial();
		}

		private void StartTutorial()
        {
            _stepIdx = 0;
			// The first equation, from stimValues[0], is drawn before the start animation begins.
			FirstEquation();
			view.PlayStart(Seq1Done);
        }

        private void Seq1Done()
        {
			StartSeq2();
        }

        private void StartSeq2()
        {
            // Entry 1 supplies the previous and current numbers for the slide-and-drop.
            var config = stimValues[1];
            view.PlaySlideAndDrop(config.previousNumber, config.currentNumber, Seq2Done);
        }

        private void Seq2Done()
        {
			PlayStartAgain();
        }

        private void PlayStartAgain()
        {
            view.PlayStartAgain(PlayStartAgainDone);
        }

        private void PlayStartAgainDone()
        {
			PlayMeteorite();
        }

        private void PlayMeteorite()
        {
			var config = stimValues[2];
			view.PlayMeteorite(config.previousNumber, config.currentNumber, PlayMeteoriteDone);
        }
        
        private void PlayMeteoriteDone()
        {
			PlaySecondMeteorite();
        }

        private void PlaySecondMeteorite()
        {
			var config = stimValues[3];
			view.PlaySecondMeteorite(config.previousNumber, config.currentNumber, PlaySecondMeteoriteDone);
		}

		private void PlaySecondMeteoriteDone()
		{
			ShowFeedback();
		}

		private void ShowFeedback()
        {
	        // Uses Show2, the screen the task shows for Training practice that is not remedial.
	        _tutorialFeedback.Show2(ShowFeedbackDone);
        }
        
        private void ShowFeedbackDone()
        {
	        PlayOutro();
        }
        
		private void PlayOutro()
        {
	        view.PlayOutro(OutroDone);
        }

		private void OutroDone()
		{
			_tutorialDone?.Invoke(this);
		}

		public void FirstEquation()
        {
			var config = stimValues[0];
			view.ShowFirstEquation(config.previousNumber, config.currentNumber);
        }
	}
}
