using System.Text;
using LightJson;
using LightJson.Serialization;
using UnityEngine.Networking;

namespace RALNOFEN.Web
{
    /// <summary>A web request's outcome together with the body it downloaded.</summary>
    public class WebRequestResponseWithHandler : WebRequestResponse
    {
        public byte[] DownloadBytes { get; }

        private string DownloadText => Encoding.UTF8.GetString(DownloadBytes);

        /// <summary>The downloaded body parsed as JSON (throws if it isn't JSON).</summary>
        public JsonValue DownloadAsJsonValue => JsonReader.Parse(DownloadText);

        /// <summary>The error with the server's own explanation (the body it sent back), if any.</summary>
        public string DetailedErrorMessage => DownloadBytes.Length == 0 ? Error : Error + ": " + DownloadText;

        public WebRequestResponseWithHandler(UnityWebRequest.Result result, long statusCode, string error, byte[] downloadBytes)
            : base(result, statusCode, error)
        {
            DownloadBytes = downloadBytes ?? new byte[0];
        }
    }
}
