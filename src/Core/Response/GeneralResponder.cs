/*
 * Times a response. Begin stores the callback, records the start time, and presents the affordance
 * with OnAffordanceEvent as its handler; the callback then receives the start and elapsed times.
 * Times come from Time.timeSinceLevelLoad, so they are seconds since the current scene loaded.
 */
using System;
using UnityEngine;

namespace KBGeneralTask.Response
{

    public class GeneralResponder : IGeneralResponder
    {
        public IGeneralAffordance Affordance { get; set; }
        protected float _startTime;
        protected float _elapsedTime;

        protected Action<IResponderOutput> ResponderDoneAction { get; private set; }

        public virtual IGeneralResponder Configure(IGeneralResponderConfig config)
        {
            return this;
        }

        public void Begin(Action<IResponderOutput> responderDone = null)
        {
            ResponderDoneAction = responderDone;

            SetStartTime();

            // The handler is set before Present so that an event raised during presentation still
            // reaches this responder.
            Affordance?.SetEventHandler(OnAffordanceEvent);
            Affordance?.Present();
        }

        protected virtual void SetStartTime()
        {
            _startTime = Time.timeSinceLevelLoad;
        }

        protected virtual void SetElapsedTime()
        {
             _elapsedTime = Time.timeSinceLevelLoad - _startTime;
        }

        /// <summary>
        /// Every affordance event reports a response. For example, a start at 12.0 and an event at
        /// 14.5 give elapsedTime 2.5.
        /// </summary>
        protected virtual void OnAffordanceEvent(IGeneralAffordance sender)
        {
            ResponderDoneAction?.Invoke(ConstructOutput(sender));
        }

        protected IResponderOutput ConstructOutput(IGeneralAffordance sender)
        {
            SetElapsedTime();

            return new GeneralResponderOutput(){
                startTime = _startTime,
                elapsedTime = _elapsedTime
            };
        }

        public IGeneralResponder SetAffordance(IGeneralAffordance responderAffordance)
        {
            Affordance = responderAffordance;
            return this;
        }
        
    }

}
