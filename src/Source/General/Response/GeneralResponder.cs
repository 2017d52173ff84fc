/*
 * Times a response from Begin until each affordance event. Begin records Time.timeSinceLevelLoad,
 * registers OnAffordanceEvent as the affordance's handler, and presents the affordance. Each event
 * builds an output with the start time and elapsed time and passes it to the callback. Every event
 * reports again, so the receiver decides which one counts.
 */
using System;
using UnityEngine;


namespace GeneralTask.Response
{
	public class GeneralResponder : IGeneralResponder
	{
		protected float _startTime;
		protected float _elapsedTime;

		public IGeneralAffordance Affordance { get; set; }
		protected Action<IResponderOutput> ResponderDoneAction { get; private set; }

		public virtual IGeneralResponder Configure(IGeneralResponderConfig config)
		{
			return this;
		}

		public void Begin(Action<IResponderOutput> responderDone = null)
		{
			ResponderDoneAction = responderDone;
			SetStartTime();
			if (Affordance != null)
			{
				// The handler is set before Present so that events raised during presentation are
				// still caught.
				Affordance.SetEventHandler(OnAffordanceEvent);
				Affordance.Present();
			}
		}

		protected virtual void SetStartTime()
		{
			_startTime = Time.timeSinceLevelLoad;
		}

		protected virtual void SetElapsedTime()
		{
			// For example, a start of 12.5 and an event at 15.0 give 2.5. The clock restarts on
			// scene load, so a load between start and event makes the result wrong.
			_elapsedTime = Time.timeSinceLevelLoad - _startTime;
		}

		protected virtual void OnAffordanceEvent(IGeneralAffordance sender)
		{
			if (ResponderDoneAction != null)
			{
				ResponderDoneAction(ConstructOutput(sender));
			}
		}

		protected IResponderOutput ConstructOutput(IGeneralAffordance sender)
		{
			SetElapsedTime();
			GeneralResponderOutput output = new GeneralResponderOutput { };
			output.startTime = _startTime;
			output.elapsedTime = _elapsedTime;
			return output;
		}

		public IGeneralResponder SetAffordance(IGeneralAffordance responderAffordance)
		{
			Affordance = responderAffordance;
			return this;
		}
	}
}
