/*
 * Turns responder reports into a response. Begin stores the ready callback and starts the
 * responder, creating a default GeneralResponder if none is set. Each report is then either
 * accepted and wrapped into a response output, or passed to Continue. The base accepts every
 * report at once; subclasses override IsResponseReady and Continue to wait for more input.
 */
using System;
using UnityEngine;

namespace KBGeneralTask.Response
{

    public class GeneralResponse : IGeneralResponse
    {

        public IGeneralResponder Responder { get; set; }
        
        protected Action<IResponseOutput> _responseReady;

        public virtual IGeneralResponse Configure(IGeneralResponseConfig config)
        {
            return this;
        }

        public void Begin(Action<IResponseOutput> responseReady)
        {
            _responseReady = responseReady;
            if(Responder == null)
            {
                // The default responder is kept, so later calls to Begin reuse it.
                Responder = DefaultResponder();
            }
            Responder?.Begin(ResponderDone);
        }

        private void ResponderDone(IResponderOutput responderOutput)
        {
            if( IsResponseReady(responderOutput) )
            {
                ResponseReady(responderOutput);
            }
            else
            {
                Continue(responderOutput);
            }
        }

        /// <summary>
        /// Receives reports that were not accepted. The base ignores them, so a subclass that
        /// rejects reports has to act on them here.
        /// </summary>
        protected virtual void Continue(IResponderOutput responderOutput)
        {
            // empty to be overridden
        }

        protected virtual bool IsResponseReady(IResponderOutput responderOutput)
        {
            return true;
        }

        private void ResponseReady(IResponderOutput responderOutput)
        {
            _responseReady?.Invoke(ConstructResponseOutput(responderOutput));
        }

        protected virtual IResponseOutput ConstructResponseOutput(IResponderOutput responderOutput)
        {
            return new GeneralResponseOutput(){
                responderOutput = responderOutput
            };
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
