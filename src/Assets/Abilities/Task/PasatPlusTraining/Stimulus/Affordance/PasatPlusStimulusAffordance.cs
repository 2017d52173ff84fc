/*
 * Presents the equation stimulus for a trial. Configure may swap in elements supplied by the
 * config. Present either writes both numbers statically and finishes at once, or runs the
 * slide-and-drop animation with the second value and finishes when that ends.
 */
using System;
using GeneralTask;
using UnityEngine;

namespace PasatPlusTraining
{
	public class PasatPlusStimulusAffordance : GeneralAffordance
    {
		private PasatPlusStimulusAffordanceElements _elements => Elements as PasatPlusStimulusAffordanceElements;
		private PasatPlusStimulusAffordanceConfig _config => Config as PasatPlusStimulusAffordanceConfig;

		private Color _color;

		public override IGeneralAffordance Configure(IGeneralAffordanceConfig config)
		{
			base.Configure(config);
			if(_config.elements != null)
			{
				SetElements(_config.elements);
			}
			return this;
		}

		public override void Present(Action<IGeneralAffordance> presentDone = null)
		{
			_presentDone = presentDone;
			// Index 0 or below draws the opening pair directly. Later indices animate the step and
			// use only secondValue, so firstValue is not written.
			if(_config.sequenceIndex < 1)
			{
				_elements.equationSequence.MoveMeteoriteOffscreen(true);
				ShowValues();
				PresentDone();
			} else {
				ShowEquationAnimation();
			}
		}

		private void ShowEquationAnimation()
		{
			_elements.equationSequence.DropMeteorite();
			_elements.equationSequence.PlaySequence(_config.secondValue, EquationAnimationDone);
		}

		private void EquationAnimationDone()
		{
			PresentDone();
		}

		private void ShowValues()
		{
            _elements.numberLeft.label.text = _config.firstValue.ToString();
            _elements.numberRight.label.text = _config.secondValue.ToString();
		}
	}
}
