// Part of the pod stand-in: the sound-level meter's HTTP endpoints that Integrations.SLM.SoundLevelMeter calls. Commands
// (/Remote/Commands/...) and setup writes (PUT /Remote/Setup) are accepted; POST /Remote/Setup answers the third-octave
// bands as the frequency parameters' value domains; POST /Remote/Data answers "LACF(100ms)" (one level) and
// "CPBLACZF(100ms)" (one level a band) in hundredths of a dB. The level is the one given (--level), else the one the pod's
// state implies; every band reports it.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

namespace PodStandIn
{
    public sealed class Meter
    {
        private static readonly string[] Bands =
        {
            "12.5 Hz", "16 Hz", "20 Hz", "25 Hz", "31.5 Hz", "40 Hz", "50 Hz", "63 Hz", "80 Hz", "100 Hz", "125 Hz",
            "160 Hz", "200 Hz", "250 Hz", "315 Hz", "400 Hz", "500 Hz", "630 Hz", "800 Hz", "1 kHz", "1.25 kHz", "1.6 kHz",
            "2 kHz", "2.5 kHz", "3.15 kHz", "4 kHz", "5 kHz", "6.3 kHz", "8 kHz", "10 kHz", "12.5 kHz", "16 kHz", "20 kHz",
        };

        private readonly PodDevice pod;
        private readonly double? level;
        private readonly HttpListener listener = new HttpListener();

        public Meter(PodDevice pod, double? level, int port)
        {
            this.pod = pod;
            this.level = level;
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Prefixes.Add($"http://localhost:{port}/");
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    ThreadPool.QueueUserWorkItem(_ => Handle(context));
                }
            }) { IsBackground = true }.Start();
        }

        private void Handle(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            string method = context.Request.HttpMethod;
            JsonNode body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                string text = reader.ReadToEnd();
                body = text.Length > 0 ? JsonNode.Parse(text) : null;
            }

            JsonNode answer = null;
            if (method == "PUT" && (path.StartsWith("/Remote/Commands/") || path == "/Remote/Setup"))
            {
                answer = new JsonObject();
            }
            else if (method == "POST" && path == "/Remote/Setup")
            {
                answer = Parameters(body, name => new JsonObject
                {
                    ["Name"] = name,
                    ["ValueDomain"] = new JsonArray(Bands.Select(b => (JsonNode)b).ToArray()),
                });
            }
            else if (method == "POST" && path == "/Remote/Data")
            {
                int hundredths = (int)Math.Round((level ?? pod.Level()) * 100);
                answer = Parameters(body, name => name switch
                {
                    "LACF(100ms)" => new JsonObject { ["Name"] = name, ["Value"] = hundredths },
                    "CPBLACZF(100ms)" => new JsonObject
                    {
                        ["Name"] = name,
                        ["Value"] = new JsonArray(Bands.Select(_ => (JsonNode)hundredths).ToArray()),
                    },
                    _ => null,
                });
            }

            byte[] bytes = Encoding.UTF8.GetBytes(answer?.ToJsonString() ?? "{\"error\":\"unknown request\"}");
            context.Response.StatusCode = answer == null ? 400 : 200;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.OutputStream.Close();
        }

        // {"Parameters":[...]} with one answer for each requested parameter name; null when one is unknown.
        private static JsonNode Parameters(JsonNode request, Func<string, JsonNode> answer)
        {
            var parameters = new JsonArray();
            foreach (JsonNode parameter in request?["Parameters"]?.AsArray() ?? new JsonArray())
            {
                JsonNode node = answer(parameter?["Name"]?.GetValue<string>());
                if (node == null)
                {
                    return null;
                }
                parameters.Add(node);
            }
            return new JsonObject { ["Parameters"] = parameters };
        }
    }
}
