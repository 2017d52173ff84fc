using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LightJson;
using RALNOFEN.Web.Utility;

namespace RALNOFEN.Web
{
    /// <summary>
    /// The app's servers: the study server (configurations, uploads) and the standards store (shared resources).
    /// Requests go through Rest, so the PROGRAM_SERVER setting redirects them.
    /// </summary>
    public static class AWSServer
    {
        public const string StudyServerAddress = "https://studyserver.example";
        public const string StandardsAddress = "https://standards.example";

        /// <summary>Headers for JSON requests to the study server.</summary>
        public static IDictionary<string, string> EC2Headers()
        {
            return new Dictionary<string, string>
            {
                { "Content-Type", "application/json" },
                { "Accept", "application/json" }
            };
        }

        /// <summary>Headers for downloads from the standards store.</summary>
        public static IDictionary<string, string> Header()
        {
            return new Dictionary<string, string>
            {
                { "Accept", "application/json" }
            };
        }

        /// <summary>
        /// Asks the study server for a server code's configuration; <paramref name="callback"/> gets the body and the
        /// HTTP status code (0 when the server couldn't be reached). A null <paramref name="version"/> asks for the latest.
        /// </summary>
        public static void GetConfiguration(string serverCode, string game, string version, Action<string, long> callback)
        {
            string url = $"{StudyServerAddress}/api/Configuration/{Uri.EscapeDataString(game)}/{Uri.EscapeDataString(serverCode)}";
            if (!string.IsNullOrEmpty(version))
            {
                url += "?version=" + Uri.EscapeDataString(version);
            }

            Rest.GetRequest(url, EC2Headers(), response =>
            {
                string body = response.DownloadBytes.Length > 0
                    ? System.Text.Encoding.UTF8.GetString(response.DownloadBytes)
                    : response.Error ?? "";
                callback?.Invoke(body, response.StatusCode);
            });
        }

        /// <summary>
        /// Downloads named JSON resources of one type (e.g. "Assessment": from .../Assessments/NAME) from the standards
        /// store, or from a server code's own folder there when <paramref name="serverCode"/> is given. The success
        /// callback gets (file name, object) pairs once all have arrived; the error callback gets the first failure's
        /// status code and message instead.
        /// </summary>
        public static async void GetResources(string game, string resourceType, IEnumerable<string> names, string serverCode,
            Action<List<(string, JsonObject)>> successCallback, Action<int, string> errorCallback)
        {
            string folder = string.IsNullOrEmpty(serverCode) ? "Standards" : Uri.EscapeDataString(serverCode);
            string baseUrl = $"{StandardsAddress}/{Uri.EscapeDataString(game)}/{folder}/{Uri.EscapeDataString(resourceType)}s/";

            var results = new List<(string, JsonObject)>();
            foreach (string name in names.ToList())
            {
                WebRequestResponseWithHandler response = await GetAsync(baseUrl + Uri.EscapeDataString(name));
                if (response.HasError)
                {
                    errorCallback?.Invoke((int)response.StatusCode, $"Failed to download {name}: {response.Error}");
                    return;
                }

                JsonObject json;
                try
                {
                    json = response.DownloadAsJsonValue.AsJsonObject;
                }
                catch (Exception e)
                {
                    errorCallback?.Invoke((int)response.StatusCode, $"Failed to parse {name}: {e.Message}");
                    return;
                }

                if (json == null)
                {
                    errorCallback?.Invoke((int)response.StatusCode, $"Downloaded {name} is not a JSON object.");
                    return;
                }
                results.Add((name, json));
            }

            successCallback?.Invoke(results);
        }

        /// <summary>Uploads a file into a user's folder of a study on the study server.</summary>
        public static void PostFileToAWS(string loggingName, string filePath, string organization, string study, string game,
            Action<WebRequestResponse> callback)
        {
            string url = string.Join("/", StudyServerAddress, "api", "Upload",
                Uri.EscapeDataString(organization ?? ""), Uri.EscapeDataString(study ?? ""), Uri.EscapeDataString(game),
                Uri.EscapeDataString(loggingName ?? ""), Uri.EscapeDataString(Path.GetFileName(filePath)));

            byte[] data;
            try
            {
                data = File.ReadAllBytes(filePath);
            }
            catch (Exception e)
            {
                callback?.Invoke(new WebRequestResponse(UnityEngine.Networking.UnityWebRequest.Result.DataProcessingError, 0, e.Message));
                return;
            }

            var headers = new Dictionary<string, string> { { "Content-Type", "application/octet-stream" } };
            Rest.PostRequest(url, headers, data, response => callback?.Invoke(response));
        }

        private static System.Threading.Tasks.Task<WebRequestResponseWithHandler> GetAsync(string url)
        {
            var completion = new System.Threading.Tasks.TaskCompletionSource<WebRequestResponseWithHandler>();
            Rest.GetRequest(url, Header(), response => completion.SetResult(response));
            return completion.Task;
        }
    }
}
