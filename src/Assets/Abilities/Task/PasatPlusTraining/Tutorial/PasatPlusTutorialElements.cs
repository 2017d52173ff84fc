/*
 * Keyframe groups for each animated tutorial piece, covering the UFO and its beam, the meteorite,
 * the equation slots, the answers and the response area, plus the equation sequence component.
 */
using UnityEngine;
using ZENTANOR;
using DG.Tweening;
using TMPro;
using UnityEngine.UI;

namespace PasatPlusTraining
{
	public class PasatPlusTutorialElements : MonoBehaviour
	{
		public TKeyframeGroup ufoKeyframes;
        public TKeyframeGroup ufoBeamKeyframes;
		public TKeyframeGroup meteoriteKeyframes;
		public TKeyframeGroup numLeftKeyframes;
		public TKeyframeGroup plusKeyframes;
        public TKeyframeGroup numRightKeyframes;
        public TKeyframeGroup equalsKeyframes;
        public TKeyframeGroup numAnswersKeyframes;
        public TKeyframeGroup responseKeyframes;

        public PasatPlusEquationSequence equationSequence;
	}
}
