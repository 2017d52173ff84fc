/*
 * Keyframe that fades the TMP_Text on the target to a set color instead of moving the transform,
 * since overriding StartTween replaces the position, scale and rotation step. With no params or
 * zero duration, the color is set at once.
 */
using UnityEngine;
using DG.Tweening;
using System;
using TMPro;

namespace ZENTANOR{
    public class TKeyframeUITextColor : TKeyframe {

        public Color color;

        override protected void StartTween(ITransitionParams transitionParams, System.Action<ProtoElement> done=null){
            TMP_Text textField = target.gameObject.GetComponent<TMP_Text>();


            float duration = 0;
            if(transitionParams != null) duration = transitionParams.duration;

            if(duration > 0){
                DG.Tweening.Ease dgEase = DGEase(transitionParams.ease);
                // One tween, so the count is 1.
                TrackTweenCount(1);
                DOTween.To(()=> textField.color, x=> textField.color = x, color, transitionParams.duration).SetEase(dgEase).OnComplete(() =>{
                    AllTweensDone(done);
                });
            }else{
                textField.color = color;
                ApplyDone(done);
            }
        }
   
 
  } 
}
