/*
 * Animates one step of a running-sum display with DOTween. PlaySequence slides the right number
 * over to the left slot while the plus sign dips and returns. At the same time it drops the new
 * number into the right slot, and the completion callback is tied to the drop only. Separate
 * helpers park a meteorite above the left number or drop it onto it. Slide and drop both use 0.7
 * seconds.
 */
using System;
using UnityEngine;
using ZENTANOR;
using DG.Tweening;

namespace PasatPlusTraining
{
	public class PasatPlusEquationSequence : MonoBehaviour
	{
		public NumberStimElement numberLeft;
		public NumberStimElement operatorPlus;
        public NumberStimElement numberRight;
		public NumberStimElement operatorEquals;
        public NumberStimElement numberAnswer;

		public NumberStimElement numberDrop;
        public NumberStimElement numberSlide;

        public Transform meteorite;

        private Action _sequenceDone;

        private Vector3 _plusHome;

        private Action _dropDone;
        private Action _slideDone;

		public void PlaySequence(int nextNum, Action sequenceDone)
		{
			_sequenceDone = sequenceDone;
			// Captured before the dip starts, because MovePlusOutOfTheWay and MovePlusBackHome
			// measure from it.
			_plusHome = operatorPlus.transform.localPosition;
			// The left label stays blank until the slide lands and copies its number in.
			numberLeft.label.text = "";
			StartSlide(0.7f);
			StartDrop(nextNum, 0.7f);
		}

		public void MoveMeteoriteOffscreen(bool immediately)
		{
			meteorite.gameObject.SetActive(true);	
			// Parks the meteorite 4 local units above the left number and shows it, without
			// animation.
			meteorite.transform.localPosition = new Vector3(numberLeft.transform.localPosition.x, numberLeft.transform.localPosition.y + 4f, numberLeft.transform.localPosition.z);
		}

		public void DropMeteorite()
		{
			meteorite.gameObject.SetActive(true);
			// Unlike the placement above, this tween uses world positions, reaching the left
			// number in 0.33 s.
			meteorite.transform.DOMove(numberLeft.transform.position, 0.33f).SetEase(Ease.OutQuad);
		}

		public void StartDrop(int nextNum, float duration, Action dropDone = null)
        {
            _dropDone = dropDone;
			numberDrop.gameObject.SetActive(true);
            numberDrop.label.text = nextNum.ToString();
            // The drop starts 2 units above the right number's height and falls to it; with the
            // right number at y 1 it falls from 3 to 1.
            var dropPos = new Vector3(numberDrop.transform.localPosition.x, numberRight.transform.localPosition.y + 2f, numberDrop.transform.localPosition.z);
            numberDrop.transform.localPosition = dropPos;
            var finalPos = new Vector3(numberDrop.transform.localPosition.x, numberRight.transform.localPosition.y, numberDrop.transform.localPosition.z);
            
            numberDrop.transform.DOLocalMoveY(finalPos.y, duration).SetEase(Ease.InOutQuad).OnComplete(DropDone);
        }

        public void StartSlide(float duration, Action slideDone = null)
        {
            _slideDone = slideDone;
            // The plus dips for half the slide time and rises for the other half, so it is home as
            // the slide ends; with 0.7 s that is 0.35 s each way.
            MovePlusOutOfTheWay(duration / 2);
            numberSlide.gameObject.SetActive(true);
            // The slide copy takes over the right number's place and text, and the right slot is
            // blanked for the incoming drop.
            numberSlide.transform.localPosition = numberRight.transform.localPosition;
            numberSlide.label.text = numberRight.label.text;
            numberRight.label.text = "";
            var pos = new Vector3(numberLeft.transform.localPosition.x, numberSlide.transform.localPosition.y, numberSlide.transform.localPosition.z);
            numberSlide.transform.DOLocalMoveX(pos.x, duration).SetEase(Ease.InOutQuad).OnComplete(SlideDone);
        }

        private void MovePlusOutOfTheWay(float duration = 0.5f)
        {
			// The dip goes 0.6 units below the recorded home height.
			operatorPlus.transform.DOLocalMoveY(_plusHome.y - 0.6f, duration).SetEase(Ease.InOutQuad).OnComplete(() => {
                MovePlusBackHome(duration);
            });
        }

        private void MovePlusBackHome(float duration = 0.5f)
        {
			operatorPlus.transform.DOLocalMoveY(_plusHome.y, duration).SetEase(Ease.InOutQuad);
        }
        
        private void SlideDone()
        {
            // The slid number becomes the new left value.
            numberLeft.label.text = numberSlide.label.text;
            numberSlide.gameObject.SetActive(false);
            _slideDone?.Invoke();
        }
        
        private void DropDone()
        {
			numberRight.label.text = numberDrop.label.text;
			numberDrop.gameObject.SetActive(false);
			operatorPlus.gameObject.SetActive(true);
			_dropDone?.Invoke();
            // The sequence callback follows the drop callback; PlaySequence passes no drop
            // callback, so only the sequence one fires there.
            _sequenceDone?.Invoke();
        }
	}
}
