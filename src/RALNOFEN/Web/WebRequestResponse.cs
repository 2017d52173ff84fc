using UnityEngine.Networking;

namespace RALNOFEN.Web
{
    /// <summary>The outcome of a web request, as UnityWebRequest reports it.</summary>
    public class WebRequestResponse
    {
        public UnityWebRequest.Result Result { get; }

        /// <summary>The HTTP status code; 0 when no response arrived.</summary>
        public long StatusCode { get; }

        /// <summary>Null on success, else what went wrong (e.g. "HTTP/1.1 404 Not Found").</summary>
        public string Error { get; }

        public bool HasError => Result != UnityWebRequest.Result.Success;

        public WebRequestResponse(UnityWebRequest.Result result, long statusCode, string error)
        {
            Result = result;
            StatusCode = statusCode;
            Error = error;
        }
    }
}
