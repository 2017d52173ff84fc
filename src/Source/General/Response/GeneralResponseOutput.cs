/*
 * Holds the responder output that made the response ready.
 */
namespace GeneralTask.Response
{
	public class GeneralResponseOutput : IResponseOutput
	{
		public IResponderOutput responderOutput;
	}
}
