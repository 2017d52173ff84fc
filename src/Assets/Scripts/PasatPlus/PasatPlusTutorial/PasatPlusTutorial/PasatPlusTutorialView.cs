/*
 * Drives the tutorial's animated equation scene by chaining keyframe-group plays through their
 * done callbacks. In most steps the UFO group plays a named keyframe and takes the next step as
 * its callback, while other groups play alongside with no callback. Every call passes null params,
 * so timing comes from ITransitionParams components on each keyframe or its group. PlayStart,
 * PlaySlideAndDrop, PlayStartAgain and PlayOutro share _playDone, so starting one replaces
 * another's pending callback. The meteorite flow keeps its own callback in _playMeteoriteDone,
 * since it runs PlaySlideAndDrop, which overwrites _playDone.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using DG.Tweening;
using ZENTANOR;

namespace PasatPlusTraining{

    public class PasatPlusTutorialView : MonoBehaviour{

       [SerializeField]
       private PasatPlusTutorialElements elements;

       [SerializeField]
       private List<TKeyframe> ufoKeyframes;


        /// <summary>
        /// Example: 4 and 7 put 4 and 7 in the side labels and show 11 as the answer.
        /// </summary>
        public void ShowFirstEquation(int num1, int num2){
            elements.equationSequence.numberLeft.label.text = num1.ToString();
            elements.equationSequence.numberRight.label.text = num2.ToString();
            elements.equationSequence.numberAnswer.gameObject.SetActive(true);
            elements.equationSequence.numberAnswer.label.text = (num1 + num2).ToString();
        }



        int _ufoSeqIdx;
        Action _playDone;

        /// <summary>
        /// Chain: start, over-left, over-plus, over-right, over-equals, over-answer, return, then
        /// done. At each stop the current number or sign goes to highlight and the previous one
        /// back to default.
        /// </summary>
        public void PlayStart(Action done){
            _playDone = done;
            elements.ufoKeyframes.PlayKeyframeNamed(null, "start", PlayNum1);
            elements.ufoBeamKeyframes.PlayKeyframeNamed(null, "up-instant", null);
            elements.meteoriteKeyframes.PlayKeyframeNamed(null, "offscreen", null);
            ResetEquationProps(null);
        }
        private void PlayNum1(ProtoElement element){
            elements.ufoKeyframes.PlayKeyframeNamed(null, "over-left", PlayPlus);
            elements.ufoBeamKeyframes.PlayKeyframeNamed(null, "down", null);
            elements.numLeftKeyframes.PlayKeyframeNamed(null, "highlight", null);
        }
        private void PlayPlus(ProtoElement element){
            elements.ufoKeyframes.PlayKeyframeNamed(null, "over-plus", PlayNum2);
            elements.numLeftKeyframes.PlayKeyframeNamed(null, "default", null);
            elements.plusKeyframes.PlayKeyframeNamed(null, "highlight", null);
        }
        private void PlayNum2(ProtoElement element){
            elements.ufoKeyframes.PlayKeyframeNamed(null, "over-right", PlayEquals);
            elements.plusKeyframes.PlayKeyframeNamed(null, "default", null);
            elements.numRightKeyframes.PlayKeyframeNamed(null, "highlight", null);
        }
        private void PlayEquals(ProtoElement element){
            elements.ufoKeyframes.PlayKeyframeNamed(null, "over-equals", PlayAnswer);
            elements.numRightKeyframes.PlayKeyframeNamed(null, "default", null);
            elements.equalsKeyframes.PlayKeyframeNamed(null, "highlight", null);
        }
        private void PlayAnswer(ProtoElement element){
            elements.ufoKeyframes.PlayKeyframeNamed(null, "over-answer", PlayReturn);
            elements.equalsKeyframes.PlayKeyframeNamed(null, "default", null);
            elements.numAnswersKeyframes.PlayKeyframeNamed(null, "highlight", null);
        }
        private void PlayReturn(ProtoElement element){
            elements.ufoKeyframes.PlayKeyframeNamed(null, "return", PlayDone);
            elements.ufoBeamKeyframes.PlayKeyframeNamed(null, "up", null);
            elements.numAnswersKeyframes.PlayKeyframeNamed(null, "default", null);
        }
        private void PlayDone(ProtoElement element){
            _playDone?.Invoke();
        }


        int _num1;
        int _nextNum;
        int _nextAnswer;
        /// <summary>
        /// Keeps num2 as the next number to drop and num1 + num2 as the answer PlayStartAgain will
        /// show; for example, 3 and 5 keep 5 and 8. num1 is used only in that sum.
        /// </summary>
        public void PlaySlideAndDrop(int num1, int num2, Action done){
            _playDone = done;
            _nextNum = num2;
            _nextAnswer = num1 + num2;

            // The slide's completion, not the UFO's, moves the flow on to SlideDone.
            elements.equationSequence.StartSlide(1f, SlideDone);
            elements.ufoKeyframes.PlayKeyframeNamed(null, "slide2", null);
            elements.numAnswersKeyframes.PlayKeyframeNamed(null, "fade-out", null);
            elements.numLeftKeyframes.PlayKeyframeNamed(null, "fade-out", null);
        }
        private void SlideDone(){
            elements.ufoKeyframes.PlayKeyframeNamed(null, "drop", null);

            elements.numLeftKeyframes.PlayKeyframeNamed(null, "default-instant", null);
            // The drop finishes this step; DropDone then calls whatever _playDone holds at that
            // moment.
            elements.equationSequence.StartDrop(_nextNum, 1.1f, DropDone);
        }
        private void DropDone(){
            _playDone?.Invoke();
        }



        /// <summary>
        /// Relies on _nextAnswer from an earlier PlaySlideAndDrop or meteorite call. It restarts
        /// the highlight chain at PlayNum1 once the answer group's reset keyframe completes,
        /// skipping the UFO's start keyframe.
        /// </summary>
        public void PlayStartAgain(Action done){
            _playDone = done;
            elements.equationSequence.numberAnswer.label.text = _nextAnswer.ToString();
            ResetEquationProps(PlayNum1);
        }



        Action _playMeteoriteDone;
        /// <summary>
        /// Flow: the meteorite drops while the UFO dodges, the UFO recovers, then slide and drop,
        /// then PlayStartAgain. done fires only after the full highlight chain.
        /// </summary>
        public void PlayMeteorite(int num1, int num2, Action done){
            _playMeteoriteDone = done;

            _num1 = num1;
            _nextNum = num2;
            _nextAnswer = num1 + num2;
            elements.meteoriteKeyframes.PlayKeyframeNamed(null, "drop", MeteoriteDropDone);
            elements.ufoKeyframes.PlayKeyframeNamed(null, "dodge", null);
        }
        private void MeteoriteDropDone(ProtoElement element){
            elements.ufoKeyframes.PlayKeyframeNamed(null, "recover", ContinueAfterRecover);
        }

        /// <summary>
        /// Same as PlayMeteorite but without the meteorite drop, dodge and recover steps.
        /// </summary>
        public void PlaySecondMeteorite(int num1, int num2, Action done){
            _playMeteoriteDone = done;
            _num1 = num1;
            _nextNum = num2;
            _nextAnswer = num1 + num2;

            PlaySlideAndDrop(_num1, _nextNum, MeteoriteSlideAndDropDone);
        }
        private void ContinueAfterRecover(ProtoElement element){
            PlaySlideAndDrop(_num1, _nextNum, MeteoriteSlideAndDropDone);
        }
        private void MeteoriteSlideAndDropDone(){
            // The callback is moved to a local and the field cleared before PlayStartAgain, which
            // stores it as the new _playDone.
            Action ad = _playMeteoriteDone;
            _playMeteoriteDone = null;
            PlayStartAgain(ad);
        }


        /// <summary>
        /// Only the response group's in keyframe calls back; the meteorite and UFO exits run
        /// alongside without being waited on.
        /// </summary>
        public void PlayOutro(Action done){
            _playDone = done;
            elements.equationSequence.numberAnswer.gameObject.SetActive(false);   
            elements.meteoriteKeyframes.PlayKeyframeNamed(null, "rolloff", null);    
            elements.ufoKeyframes.PlayKeyframeNamed(null, "offscreen", null);
            elements.responseKeyframes.PlayKeyframeNamed(null, "in", PlayOutroDone);    
        }
        public void PlayOutroDone(ProtoElement element){
            _playDone?.Invoke();
        }



        /// <summary>
        /// Only the answer group's keyframe carries resetDone, so the callback follows that one
        /// reset; the response group is also sent to its offscreen-instant keyframe.
        /// </summary>
        private void ResetEquationProps(Action<ProtoElement> resetDone){
            elements.numLeftKeyframes.PlayKeyframeNamed(null, "default-instant", null);
            elements.plusKeyframes.PlayKeyframeNamed(null, "default-instant", null);
            elements.numRightKeyframes.PlayKeyframeNamed(null, "default-instant", null);
            elements.equalsKeyframes.PlayKeyframeNamed(null, "default-instant", null);
            elements.numAnswersKeyframes.PlayKeyframeNamed(null, "default-instant", resetDone);

            elements.responseKeyframes.PlayKeyframeNamed(null, "offscreen-instant", null);    
        }



    }
}
