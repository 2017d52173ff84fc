/*
 * Starts a responder and turns its outputs into a response. If none is set, a default
 * GeneralResponder is created. Each responder output is tested by IsResponseReady. Accepted
 * outputs are wrapped in a GeneralResponseOutput and passed to the responseReady callback, and the
 * others go to Continue. The base accepts the first output.
 */
using System;


namespace GeneralTask.Response
{
	public class GeneralResponse : IGeneralResponse
	{
		public IGeneralResponder Responder { get; set; }
		protected Action<IResponseOutput> _responseReady = null;

		public virtual IGeneralResponse Configure(IGeneralResponseConfig config)
		{
			return this;
		}

		public void Begin(Action<IResponseOutput> responseReady)
		{
			_responseReady = responseReady;
			if (Responder == null)
			{
				// The default responder has no affordance, so it presents nothing and raises no
				// events.
				Responder = DefaultResponder();
			}
			if (Responder != null)
			{
				Responder.Begin(ResponderDone);
			}
		}

		private void ResponderDone(IResponderOutput responderOutput)
		{
			if (IsResponseReady(responderOutput))
			{
				ResponseReady(responderOutput);
			}
			else
			{
				Continue(responderOutput);
			}
		}

		/// <summary>
		/// Receives outputs that were not accepted. The base ignores them, and the responder keeps
		/// delivering later events.
		/// </summary>
		protected virtual void Continue(IResponderOutput responderOutput)
		{
		}

		protected virtual bool IsResponseReady(IResponderOutput responderOutput)
		{
			// Returning true makes the first responder event complete the response. An override
			// returning false sends the output to Continue instead.
			return true;
		}

		private void ResponseReady(IResponderOutput responderOutput)
		{
			if (_responseReady != null)
			{
				_responseReady(ConstructResponseOutput(responderOutput));
			}
		}

		protected virtual IResponseOutput ConstructResponseOutput(IResponderOutput responderOutput)
		{
			GeneralResponseOutput output = new GeneralResponseOutput { };
			output.responderOutput = responderOutput;
			return output;
		}

		protected virtual IGeneralResponder DefaultResponder()
		{
			return new GeneralResponder();
		}

		public IGeneralResponse SetResponder(IGeneralResponder responder)
		{
			Responder = responder;
			return this;
		}
	}
}
