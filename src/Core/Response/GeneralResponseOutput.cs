/*
 * Response result wrapping the responder's timing output.
 */
using UnityEngine;

namespace KBGeneralTask.Response
{
    public class GeneralResponseOutput : IResponseOutput
    {
        public IResponderOutput responderOutput;
    }

}
