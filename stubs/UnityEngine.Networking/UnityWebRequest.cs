// Stand-in for UnityEngine.Networking.UnityWebRequest (Unity engine): src/ uses only the Result enum, to read the
// outcome of its own web wrapper's responses; requests themselves go through that wrapper, not through this class.
namespace UnityEngine.Networking
{
    public class UnityWebRequest
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError
        }
    }
}
