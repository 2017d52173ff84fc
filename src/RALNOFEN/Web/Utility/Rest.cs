/*
 * Sends GET, POST and PUT requests through one shared HttpClient and turns each outcome into a
 * WebRequestResponseWithHandler: a 2xx reply becomes Success, any other reply a ProtocolError with
 * its status and body, and a timeout or connection failure a ConnectionError with status 0. The
 * public methods differ only in method and body. Most hand SendAsync's task to Invoke, which
 * awaits it and passes the result to the callback, while PostRequestAsync returns the task itself.
 * String bodies go out as UTF-8.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace RALNOFEN.Web.Utility
{
    /// <summary>
    /// REST requests over HttpClient. Every address goes through <see cref="Web.Resolve(string)"/>. Callbacks run
    /// on the caller's synchronization context (the frame loop when called from it), as UnityWebRequest's do.
    /// A timeout of 0 means the default (100 s).
    /// </summary>
    public static class Rest
    {
        /// <summary>
        /// The client's own timeout is switched off because SendAsync sets each request's limit
        /// with a CancellationTokenSource; one client serves every request.
        /// </summary>
        private static readonly HttpClient client = new HttpClient(new HttpClientHandler(), false)
        {
            Timeout = Timeout.InfiniteTimeSpan
        };

        private static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(100);

        public static void GetRequest(string url, IDictionary<string, string> headers,
            Action<WebRequestResponseWithHandler> callback, int timeout = 0)
        {
            // A GET has no body, so BuildRequest makes no content and drops any Content-Type in
            // headers.
            Invoke(SendAsync(HttpMethod.Get, url, headers, null, timeout), callback);
        }

        public static void PostRequest(string url, IDictionary<string, string> headers, string body,
            Action<WebRequestResponseWithHandler> callback, int timeout = 0)
        {
            Invoke(SendAsync(HttpMethod.Post, url, headers, Encode(body), timeout), callback);
        }

        public static void PostRequest(string url, IDictionary<string, string> headers, byte[] body,
            Action<WebRequestResponseWithHandler> callback, int timeout = 0)
        {
            Invoke(SendAsync(HttpMethod.Post, url, headers, body, timeout), callback);
        }

        public static Task<WebRequestResponseWithHandler> PostRequestAsync(string url,
            IDictionary<string, string> headers, string body, int timeout = 0)
        {
            return SendAsync(HttpMethod.Post, url, headers, Encode(body), timeout);
        }

        public static void PutRequest(string url, IDictionary<string, string> headers, string body,
            Action<WebRequestResponse> callback, int timeout = 0)
        {
            Invoke(SendAsync(HttpMethod.Put, url, headers, Encode(body), timeout), callback);
        }

        private static byte[] Encode(string body)
        {
            return body == null ? null : Encoding.UTF8.GetBytes(body);
        }

        /// <summary>
        /// The double cast lets the concrete response reach a callback typed for it or its base
        /// class. A throwing callback is logged here, since an async void method has no caller to
        /// catch it.
        /// </summary>
        private static async void Invoke<T>(Task<WebRequestResponseWithHandler> request, Action<T> callback)
            where T : WebRequestResponse
        {
            WebRequestResponseWithHandler response = await request;
            try
            {
                callback?.Invoke((T)(WebRequestResponse)response);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private static async Task<WebRequestResponseWithHandler> SendAsync(HttpMethod method, string url,
            IDictionary<string, string> headers, byte[] body, int timeout)
        {
            // One token bounds both the send and the reading of the body; a timeout of 0 or below
            // uses the default, and 5 gives 5 seconds.
            using (var cancellation = new CancellationTokenSource(timeout > 0 ? TimeSpan.FromSeconds(timeout) : DefaultTimeout))
            {
                try
                {
                    using (HttpRequestMessage request = BuildRequest(method, Web.Resolve(url), headers, body))
                    using (HttpResponseMessage response = await client.SendAsync(request, cancellation.Token))
                    {
                        byte[] data = await response.Content.ReadAsByteArrayAsync(cancellation.Token);
                        long status = (long)response.StatusCode;
                        if (response.IsSuccessStatusCode)
                        {
                            return new WebRequestResponseWithHandler(UnityWebRequest.Result.Success, status, null, data);
                        }

                        // A non-success reply still keeps its body in the response, with an error
                        // text such as HTTP/1.1 404 Not Found.
                        string error = $"HTTP/{response.Version} {status} {response.ReasonPhrase}";
                        return new WebRequestResponseWithHandler(UnityWebRequest.Result.ProtocolError, status, error, data);
                    }
                }
                catch (OperationCanceledException)
                {
                    // The token firing ends here; status 0 tells callers that no reply arrived.
                    return new WebRequestResponseWithHandler(UnityWebRequest.Result.ConnectionError, 0, "Request timeout", null);
                }
                catch (Exception e) when (e is HttpRequestException || e is InvalidOperationException || e is UriFormatException)
                {
                    return new WebRequestResponseWithHandler(UnityWebRequest.Result.ConnectionError, 0, e.Message, null);
                }
            }
        }

        private static HttpRequestMessage BuildRequest(HttpMethod method, string url,
            IDictionary<string, string> headers, byte[] body)
        {
            var request = new HttpRequestMessage(method, url);
            // Any body is labelled application/json by default, byte uploads included, until a
            // Content-Type entry in headers replaces it.
            if (body != null)
            {
                request.Content = new ByteArrayContent(body);
                request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            }

            if (headers != null)
            {
                foreach (KeyValuePair<string, string> header in headers)
                {
                    // Content-Type belongs to the content's headers rather than the request's, so
                    // it is set there, and skipped when there is no body.
                    if (string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                    {
                        if (request.Content != null)
                        {
                            request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(header.Value);
                        }
                    }
                    else
                    {
                        // Other headers are added without format checks; the false returned for a
                        // rejected name is ignored.
                        request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                }
            }
            return request;
        }
    }
}
