/*
 * Drives a networked sound level meter over HTTP and turns its readings into averaged dB SPL
 * values. Every request carries JSON and a Basic authorization header. Callers are expected to run
 * Connect first: it loads the CPB template, sets third-octave bandwidth and the channel, then
 * fills the sorted frequency list that the tone and narrow-band methods index into. Each
 * measurement method loops, polling one data parameter about once a second and averaging whatever
 * readings arrived. All network calls go through Put or Post, which wrap a callback-based REST
 * helper in a task. Failures come back as sentinel values rather than exceptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using RALNOFEN.Web;
using LightJson;
using UnityEngine;
using UnityEngine.Networking;

namespace Integrations.SLM 
{
    public class SoundLevelMeter 
    {
        private readonly string ipAddress;
        /// <summary>
        /// Shared by every Put and Post request; it holds only the authorization header built in
        /// the constructor.
        /// </summary>
        private readonly IDictionary<string, string> headers;
        /// <summary>
        /// Compact JSON {"QueryUser":[{"QueryAnswer":"Yes"}]}, built once here and sent as the body
        /// of the Reset command.
        /// </summary>
        private readonly string confirmBody;

        /// <summary>
        /// When false, LogDebug writes nothing, the other log methods write only to the Unity
        /// console, and request URLs and bodies are not logged.
        /// </summary>
        private readonly bool exhaustiveLogging;
        private LocalLogger _logger;
        /// <summary>
        /// Created lazily on first use. Every path that reaches it checks exhaustiveLogging first,
        /// so no file logger is created while that flag is false.
        /// </summary>
        private LocalLogger Logger => _logger ?? (_logger = new LocalLogger("PodLogs", "SLM"));

        /// <summary>
        /// Band frequencies in ascending order, rebuilt by GetFrequencies on each Connect.
        /// Positions in this list are used directly as indices into the CPBLACZF(100ms) array, so
        /// it must be filled before any tone or narrow-band measurement.
        /// </summary>
        private readonly List<FrequencyValue> frequencyValues = new List<FrequencyValue>();

        public SoundLevelMeter(string ipAddress, string userName, string password, bool exhaustiveLogging) 
        {
            this.ipAddress = ipAddress;
            this.exhaustiveLogging = exhaustiveLogging;

            // Basic scheme credential: the Base64 of the UTF-8 text "user:password". For example,
            // "a:b" gives "YTpi".
            string bearer = Convert.ToBase64String(Encoding.UTF8.GetBytes(userName + ":" + password));
            
            headers = new Dictionary<string, string> 
            {
                { "authorization", "Basic " + bearer }
            };

            var confirmResponseValue = new JsonObject { ["QueryAnswer"] = "Yes" };
            var confirmQueryValue = new JsonObject { ["QueryUser"] = new JsonArray(confirmResponseValue) };
            confirmBody = confirmQueryValue.ToString(false);

            LogDebug("SLM Instantiated for ip " + ipAddress);
        }

        /// <summary>
        /// Returns true only when all three steps succeed in order: template load, parameter setup
        /// and frequency fetch. A false from any step stops the sequence. Cancellation or any
        /// exception also yields false instead of propagating.
        /// </summary>
        public async Task<bool> Connect(string channel, CancellationToken cancellationToken) 
        {
            try 
            {
                LogDebug("SLM connecting to channel " + channel);

                // Load the CPB preset (used below)
                var response = await Put("/Remote/Commands/LoadTemplateCommand", new JsonObject { { "Value", @"\CPB" } }.ToString(false), cancellationToken);
                if (response.Result != UnityWebRequest.Result.Success)
                {
                    /*
                     * The SLM has a tendency to time out after completing the LoadTemplateCommand
                     * and returns a false error code 400.
                     * If this is encountered, wait 5 seconds for it to catch up and continue.
                     */

                    if (response.StatusCode == 400)
                    {
                        LogWarning("Connect SLM technically responded with error code 400, but it often completes " +
                                "anyway. Waiting.");
                        await Task.Delay(5000);
                    }
                    else
                    {
                        LogWarning("Connect LoadTemplateCommand Error: " + response.Error);
                        // Any failure other than a 400 stops here, before any setup parameters are
                        // sent.
                        return false;
                    }
                }

                // Set up the power channel
                var cpbBand = new JsonObject { { "Name", "CPBBandwidth" }, { "Value", "ThirdOctaves" } };
                // The channel string is passed through unchanged as the device's ChannelUsed
                // value.
                var channelChange = new JsonObject { { "Name", "ChannelUsed" }, { "Value", channel } };
                var parameters = new JsonArray(cpbBand, channelChange);

                // Bandwidth and channel travel together in a single PUT to /Remote/Setup.
                if (!await SetParams(parameters, cancellationToken))
                {
                    return false;
                }

                // The frequency list is read last, after bandwidth and channel are set, and it
                // replaces any list from an earlier Connect.
                if (!await GetFrequencies(cancellationToken))
                {
                    return false;
                }

                LogDebug("Connection Success");
                return true;
            }
            catch (TaskCanceledException)
            {
                return false;
            }
            catch (OperationCanceledException)
            {
                return false;
            }
            catch (Exception ex)
            {
                LogException(ex, "Connecting to SLM");
                return false;
            }
        }

        /// <summary>
        /// Wraps the array as {"Parameters": [...]} and PUTs it to /Remote/Setup. Returns true only
        /// on a successful web result, and false on failure, cancellation or exception.
        /// </summary>
        private async Task<bool> SetParams(JsonArray parameters, CancellationToken cancellationToken)
        {
            try
            {
                var response = await Put("/Remote/Setup", new JsonObject { { "Parameters", parameters } }.ToString(false), cancellationToken);
                if (response.Result != UnityWebRequest.Result.Success)
                {
                    LogWarning("SetParams PUT Setup Command Error: " + response.Error);
                    return false;
                }

                LogDebug("SetParams Success");
                return true;
            }
            catch (TaskCanceledException)
            {
                return false;
            }
            catch (OperationCanceledException)
            {
                return false;
            }
            catch (Exception ex)
            {
                LogException(ex, "SetParams");
                return false;
            }
        }

        /// <summary>
        /// Asks /Remote/Setup, with ValueDomain set, for the allowed values of the lower and upper
        /// LACZeq frequency parameters and merges both lists into frequencyValues. The list is
        /// cleared first, so a failed call leaves it empty or partly filled rather than holding
        /// bands from an earlier call.
        /// </summary>
        private async Task<bool> GetFrequencies(CancellationToken cancellationToken)
        {
            try
            {
                frequencyValues.Clear();

                string requestBody = new JsonObject 
                {
                    { "ValueDomain", true },
                    { "EnumAsInt", false },
                    { 
                        "Parameters", 
                        new JsonArray {
                            new JsonObject { { "Name", "LACZeqLowerFrequency" } }, 
                            new JsonObject { { "Name", "LACZeqHigherFrequency" } } 
                        } 
                    }
                }.ToString(false);

                var response = await Post("/Remote/Setup", requestBody, cancellationToken);
                if (response.Result != UnityWebRequest.Result.Success)
                {
                    LogWarning("GetFrequencies POST Setup Command Error: " + response.Error);
                    return false;
                }

                var parameters = (JsonObject)response.DownloadAsJsonValue;
                if (!parameters.ContainsKey("Parameters"))
                {
                    LogWarning("GetFrequencies POST Setup Command Error: No Data Received");
                    return false;
                }

                JsonObject lowerParameter = null;
                JsonObject higherParameter = null;
                // Entries are matched by Name. Unknown names are logged and ignored, and a
                // repeated name keeps the last entry seen.
                foreach (JsonObject parameter in parameters["Parameters"].AsJsonArray)
                {
                    if (parameter["Name"] == "LACZeqLowerFrequency")
                    {
                        lowerParameter = parameter;
                    }
                    else if(parameter["Name"] == "LACZeqHigherFrequency")
                    {
                        higherParameter = parameter;
                    }
                    else
                    {
                        LogWarning($"GetFrequencies POST Setup Command Error: Received unexpected parameter {parameter["Name"]}");
                    }
                }

                // Both value domains are required; a reply carrying only one of them is treated as
                // failure.
                if (lowerParameter == null || higherParameter == null)
                {
                    LogError("GetFrequencies POST Setup Command Error: Failed to receive all expected frequency data.");
                    return false;
                }

                var lowerFrequencies = lowerParameter["ValueDomain"].AsJsonArray;
                var higherFrequencies = higherParameter["ValueDomain"].AsJsonArray;

                // Every lower label is added, and a higher label is added only if its exact text
                // has not appeared yet. For example, lower {"20 Hz","25 Hz"} and higher {"25
                // Hz","1 kHz"} yield three bands. FrequencyValue throws on an unknown unit, which
                // sends control to the general catch.
                var seenLabels = new HashSet<string>();
                foreach (string lowerValue in lowerFrequencies)
                {
                    frequencyValues.Add(new FrequencyValue(lowerValue));
                    seenLabels.Add(lowerValue);
                }

                foreach (string higherValue in higherFrequencies)
                {
                    if (seenLabels.Add(higherValue))
                    {
                        frequencyValues.Add(new FrequencyValue(higherValue));
                    }
                }

                // Sorting by numeric value rather than by label text places "1 kHz" (1000) after
                // "25 Hz" (25). GetIndexOfBestFit relies on this ascending order to stop its scan.
                frequencyValues.Sort((x, y) => x.frequency.CompareTo(y.frequency));

                LogDebug("GetFrequencies success.");
                return true;
            }
            catch (TaskCanceledException)
            {
                return false;
            }
            catch (OperationCanceledException)
            {
                return false;
            }
            catch (Exception ex)
            {
                LogException(ex, "Retrieving frequencies");
                return false;
            }
        }

        /// <summary>
        /// Reads one integer parameter from /Remote/Data, inspecting only the first element of the
        /// returned Parameters array. int.MaxValue is the failure sentinel for every error,
        /// cancellation or exception, so callers must compare against it before using the result.
        /// </summary>
        private async Task<int> GetIntData(string name, CancellationToken cancellationToken)
        {
            try
            {
                string requestBody = new JsonObject 
                {
                    { "Value", true },
                    { 
                        "Parameters", 
                        new JsonArray 
                        {
                            new JsonObject 
                            {
                                { "Name", name }
                            }
                        }
                    }
                }.ToString(false);

                var response = await Post("/Remote/Data", requestBody, cancellationToken);
                if (response.Result != UnityWebRequest.Result.Success)
                {
                    LogWarning("GetIntData POST Data Command Error: " + response.Error);
                    return int.MaxValue;
                }

                var parameters = (JsonObject)response.DownloadAsJsonValue;
                if (!parameters.ContainsKey("Parameters"))
                {
                    LogWarning("GetIntData POST Data Command Error: No Data Received");
                    return int.MaxValue;
                }

                var parameter = (JsonObject)parameters["Parameters"].AsJsonArray[0];
                if (!parameter.ContainsKey("Value"))
                {
                    LogWarning("GetIntData POST Data Command Error: Expected Int, Received No Value");
                    return int.MaxValue;
                }

                if (!parameter["Value"].IsInteger)
                {
                    LogWarning($"GetIntData POST Data Command Error: Expected Int received {parameter["Value"].Type}");
                    return int.MaxValue;
                }

                LogDebug($"GetIntData \"{name}\" success.");
                return parameter["Value"].AsInteger;
            }
            catch (TaskCanceledException)
            {
                return int.MaxValue;
            }
            catch (OperationCanceledException)
            {
                return int.MaxValue;
            }
            catch (Exception ex)
            {
                LogException(ex, $"GetIntData \"{name}\"");
                return int.MaxValue;
            }
        }

        /// <summary>
        /// Sends the same request as GetIntData, but expects Value to be a JSON array and converts
        /// each element with AsInteger. Any failure returns an empty array, which callers treat as
        /// no reading.
        /// </summary>
        private async Task<int[]> GetIntArrayData(string name, CancellationToken cancellationToken)
        {
            try
            {
                string requestBody = new JsonObject
                {
                    { "Value", true },
                    {
                        "Parameters",
                        new JsonArray
                        {
                            new JsonObject
                            {
                                { "Name", name }
                            }
                        }
                    }
                }.ToString(false);

                var response = await Post("/Remote/Data", requestBody, cancellationToken);
                if (response.Result != UnityWebRequest.Result.Success)
                {
                    LogWarning("GetIntArrayData POST Data Command Error: " + response.Error);
                    return Array.Empty<int>();
                }

                var parameters = (JsonObject)response.DownloadAsJsonValue;
                if (!parameters.ContainsKey("Parameters"))
                {
                    LogWarning("GetIntArrayData POST Data Command Error: No Data Received");
                    return Array.Empty<int>();
                }

                var parameter = (JsonObject)parameters["Parameters"].AsJsonArray[0];
                if (!parameter.ContainsKey("Value"))
                {
                    LogWarning("GetIntArrayData POST Data Command Error: Expected Int, Received No Value");
                    return Array.Empty<int>();
                }

                if (!parameter["Value"].IsJsonArray)
                {
                    LogWarning($"GetIntArrayData POST Data Command Error: Expected Int received {parameter["Value"].Type}");
                    return Array.Empty<int>();
                }

                var receivedArray = parameter["Value"].AsJsonArray;
                var returnValue = new int[receivedArray.Count];

                for (int x = 0; x < receivedArray.Count; ++x)
                {
                    returnValue[x] = receivedArray[x].AsInteger;
                }

                LogDebug($"GetIntArrayData \"{name}\" success.");
                return returnValue;
            }
            catch (TaskCanceledException)
            {
                return Array.Empty<int>();
            }
            catch (OperationCanceledException)
            {
                return Array.Empty<int>();
            }
            catch (Exception ex)
            {
                LogException(ex, $"GetIntArrayData \"{name}\"");
                return Array.Empty<int>();
            }
        }

        /// <summary>
        /// Returns the index of the band closest to frequency on a ratio scale. The scan returns at
        /// once on an exact match and otherwise stops at the first band above the target, then
        /// compares the target with its two neighbours by ratio. With bands 1000 and 1250, a target
        /// of 1100 gives 1100/1000 = 1.10 against 1250/1100 ≈ 1.14, so 1000 wins; 1150 gives 1.15
        /// against about 1.09, so 1250 wins. Equal ratios pick the lower band.
        /// </summary>
        private int GetIndexOfBestFit(double frequency)
        {
            int i = 0;
            for(; i < frequencyValues.Count; i++)
            {
                if (frequencyValues[i].frequency == frequency)
                {
                    return i;
                }
                else if (frequencyValues[i].frequency > frequency)
                {
                    break;
                }
            }

            return frequency / frequencyValues[i - 1].frequency <= frequencyValues[i].frequency / frequency
                ? i - 1
                : i;
        }

        /// <summary>
        /// Averages the band nearest to frequency. Each pass waits one cancellable second, then
        /// polls the CPB array. Only a poll that finishes within two seconds advances
        /// totalWaitTime, so duration counts completed polls rather than wall time: duration 3
        /// needs three completed polls and takes at least three seconds. NaN means no samples,
        /// cancellation or an exception.
        /// </summary>
        public async Task<double> GetToneLevelSPL(double frequency, double duration, CancellationToken cancellationToken)
        {
            try
            {
                int index = GetIndexOfBestFit(frequency);

                var lastMeasurements = new List<double>();
                double totalWaitTime = 0;

                while (totalWaitTime < duration)
                {
                    await Task.Delay(1000, cancellationToken);
                    var slmDataTask = GetIntArrayData("CPBLACZF(100ms)", cancellationToken);

                    // The two-second race only stops waiting. A slow poll keeps running, its
                    // reading is dropped and it does not count toward duration.
                    if (await Task.WhenAny(slmDataTask, Task.Delay(2000)) == slmDataTask)
                    {
                        totalWaitTime++;
                        var result = slmDataTask.Result;

                        // An empty array still counts as a completed poll but adds no sample.
                        if (result.Length != 0)
                        {
                            // Integer readings are scaled by 1/100, so 6523 is stored as 65.23,
                            // the value later logged as dB SPL.
                            lastMeasurements.Add(result[index] / 100.0);
                        }
                    }
                }

                if (lastMeasurements.Count == 0)
                {
                    return double.NaN;
                }

                var average = lastMeasurements.Average();
                Log($"Tone {frequency} Hz: {average}dB SPL");
                return average;
            }
            catch (TaskCanceledException)
            {
                return double.NaN;
            }
            catch (OperationCanceledException)
            {
                return double.NaN;
            }
            catch (Exception ex)
            {
                LogException(ex, $"GetToneLevel {frequency} Hz {duration} s");
                return double.NaN;
            }
        }

        /// <summary>
        /// PUTs an empty JSON object to the PauseContinue command. Returns true only on a
        /// successful web result.
        /// </summary>
        private async Task<bool> ToggleRecording(CancellationToken cancellationToken)
        {
            try
            {
                var response = await Put("/Remote/Commands/PauseContinue", "{}", cancellationToken);
                if (response.Result != UnityWebRequest.Result.Success)
                {
                    LogWarning("ToggleRecording PUT PauseContinue command error: " + response.Error);
                    return false;
                }

                return true;
            }
            catch (TaskCanceledException)
            {
                return false;
            }
            catch (OperationCanceledException)
            {
                return false;
            }
            catch (Exception ex)
            {
                LogException(ex, "ToggleRecording");
                return false;
            }
        }

        /// <summary>
        /// Sends the Reset command with confirmBody as the request body.
        /// </summary>
        private async Task<bool> ResetRecording(CancellationToken cancellationToken)
        {
            try
            {
                var response = await Put("/Remote/Commands/Reset", confirmBody, cancellationToken);

                if (response.Result != UnityWebRequest.Result.Success)
                {
                    LogWarning("ResetRecording PUT PauseContinue command error: " + response.Error);
                    return false;
                }

                return true;
            }
            catch (TaskCanceledException)
            {
                return false;
            }
            catch (OperationCanceledException)
            {
                return false;
            }
            catch (Exception ex)
            {
                LogException(ex, "ResetRecording");
                return false;
            }
        }

        /// <summary>
        /// Public wrapper around ResetRecording. A failed reset or an unexpected exception returns
        /// false, while cancellation is swallowed and falls through to return true.
        /// </summary>
        public async Task<bool> CleanUpRecording(CancellationToken cancellationToken)
        {
            try
            {
                if (!await ResetRecording(cancellationToken))
                {
                    return false;
                }
            }
            catch (TaskCanceledException)
            { }
            catch (OperationCanceledException)
            { }
            catch (Exception ex)
            {
                LogException(ex, "CleanUpRecording");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Works like GetToneLevelSPL, but targets the band nearest the geometric centre of the
        /// range. For example, 800 Hz to 1250 Hz gives sqrt(1,000,000) = 1000 Hz. The result is
        /// that one band's level, not a sum across the range.
        /// </summary>
        public async Task<double> GetNarrowBandLevelSPL(
            double lowerFrequency,
            double upperFrequency,
            double duration,
            CancellationToken cancellationToken)
        {
            try
            {
                var centerFrequency = Math.Sqrt(lowerFrequency * upperFrequency);
                int index = GetIndexOfBestFit(centerFrequency);

                var lastMeasurements = new List<double>();
                double totalWaitTime = 0;

                while (totalWaitTime < duration)
                {
                    await Task.Delay(1000, cancellationToken);
                    var slmDataTask = GetIntArrayData("CPBLACZF(100ms)", cancellationToken);
                    if (await Task.WhenAny(slmDataTask, Task.Delay(2000)) == slmDataTask)
                    {
                        totalWaitTime++;
                        var result = slmDataTask.Result;

                        if (result.Length != 0)
                        {
                            lastMeasurements.Add(result[index] / 100.0);
                        }
                    }
                }

                if (lastMeasurements.Count == 0)
                {
                    return double.NaN;
                }

                var average = lastMeasurements.Average();
                Log($"NarrowBand {lowerFrequency} Hz to {upperFrequency} Hz: {average}dB SPL");
                return average;
            }
            catch (TaskCanceledException)
            {
                return double.NaN;
            }
            catch (OperationCanceledException)
            {
                return double.NaN;
            }
            catch (Exception ex)
            {
                LogException(ex, $"GetNarrowBandLevel {lowerFrequency} Hz to {upperFrequency} Hz {duration}s");
                return double.NaN;
            }
        }

        /// <summary>
        /// Polls the single LACF(100ms) value instead of a band array, with the same one-second
        /// pacing and completed-poll count as the band methods. An int.MaxValue reply counts as a
        /// poll but adds no sample.
        /// </summary>
        public async Task<double> GetBroadBandLevelSPL(double duration, CancellationToken cancellationToken)
        {
            try
            {
                var lastMeasurements = new List<double>();
                double totalWaitTime = 0;

                while (totalWaitTime < duration)
                {
                    await Task.Delay(1000, cancellationToken);
                    var slmDataTask = GetIntData("LACF(100ms)", cancellationToken);
                    if (await Task.WhenAny(slmDataTask, Task.Delay(2000)) == slmDataTask)
                    {
                        totalWaitTime++;
                        var result = slmDataTask.Result;

                        if (result != int.MaxValue)
                        {
                            lastMeasurements.Add(result / 100.0);
                        }
                    }
                }

                if (lastMeasurements.Count == 0)
                {
                    return double.NaN;
                }

                var average = lastMeasurements.Average();
                Log($"BroadBand: {average}dB SPL");
                return average;
            }
            catch (TaskCanceledException)
            {
                return double.NaN;
            }
            catch (OperationCanceledException)
            {
                return double.NaN;
            }
            catch(Exception ex)
            {
                LogException(ex, $"GetBroadBandLevel {duration} s");
                return double.NaN;
            }
        }

        /// <summary>
        /// Adapts the callback-based PutRequest to a task: the callback completes a
        /// TaskCompletionSource, and the continuation unwraps its result. The token goes only to
        /// ContinueWith, so cancelling makes the returned task cancelled and awaiting it throws
        /// TaskCanceledException. The request itself keeps running and later completes the source
        /// unobserved.
        /// </summary>
        private Task<WebRequestResponse> Put(string endpoint, string body, CancellationToken cancellationToken)
        {
            var webRequestCompleted = new TaskCompletionSource<WebRequestResponse>();
            string url = $"http://{ipAddress}{endpoint}";

            if (exhaustiveLogging)
            {
                LogDebug($"PUT '{url}' '{body}'");
            }

            RALNOFEN.Web.Utility.Rest.PutRequest(url, headers, body, (webRequestResponse) => webRequestCompleted.SetResult(webRequestResponse));

            return webRequestCompleted.Task.ContinueWith(
                completedTask => completedTask.GetAwaiter().GetResult(),
                cancellationToken,
                TaskContinuationOptions.ExecuteSynchronously,
                TaskScheduler.Default);
        }

        /// <summary>
        /// Uses the same adaptation as Put, for POST requests whose response also exposes the
        /// parsed JSON body through DownloadAsJsonValue.
        /// </summary>
        private Task<WebRequestResponseWithHandler> Post(string endpoint, string body, CancellationToken cancellationToken)
        {
            var webRequestCompleted = new TaskCompletionSource<WebRequestResponseWithHandler>();
            string url = $"http://{ipAddress}{endpoint}";

            if (exhaustiveLogging)
            {
                LogDebug($"POST '{url}' '{body}'");
            }

            RALNOFEN.Web.Utility.Rest.PostRequest(url, headers, body, (webRequestResponse) => webRequestCompleted.SetResult(webRequestResponse));

            return webRequestCompleted.Task.ContinueWith(
                completedTask => completedTask.GetAwaiter().GetResult(),
                cancellationToken,
                TaskContinuationOptions.ExecuteSynchronously,
                TaskScheduler.Default);
        }

        /// <summary>
        /// Each line is stamped with local time and zone offset. Embedded newlines are followed by
        /// four spaces, so continuation lines sit indented under their entry.
        /// </summary>
        private void LogDebug(string line)
        {
            if (!exhaustiveLogging)
            {
                return;
            }

            Logger.PushLine($"[{DateTime.Now:MM/dd/yyyy HH:mm:ss K}] {line.Replace("\n", "\n    ")}");
        }

        /// <summary>
        /// The file entry uses the same timestamp and indentation as LogDebug, and is written only
        /// in exhaustive mode; LogWarning and LogError follow this same pattern.
        /// </summary>
        private void Log(string line)
        {
            // Always log these messages
            Debug.Log("SLM: " + line);
            
            if (!exhaustiveLogging)
            {
                return;
            }

            Logger.PushLine($"[{DateTime.Now:MM/dd/yyyy HH:mm:ss K}] {line.Replace("\n", "\n    ")}");
        }

        private void LogWarning(string line)
        {
            // Always log these messages
            Debug.LogWarning("SLM: " + line);

            if (!exhaustiveLogging)
            {
                return;
            }

            Logger.PushLine($"[{DateTime.Now:MM/dd/yyyy HH:mm:ss K}] {line.Replace("\n", "\n    ")}");
        }

        private void LogError(string line)
        {
            // Always log these messages
            Debug.LogError("SLM: " + line);

            if (!exhaustiveLogging)
            {
                return;
            }

            Logger.PushLine($"[{DateTime.Now:MM/dd/yyyy HH:mm:ss K}] {line.Replace("\n", "\n    ")}");
        }

        /// <summary>
        /// The console gets the whole exception text as a warning. The file entry, written only in
        /// exhaustive mode, splits out message, source and stack trace, skips any of them that is
        /// null or empty, and pushes all lines as one batch.
        /// </summary>
        private void LogException(Exception ex, string context)
        {
            Debug.LogWarning($"SLM Exception caught for context {context}: {ex}");

            if (!exhaustiveLogging)
            {
                return;
            }

            var lines = new List<string> 
            {
                $"[{DateTime.Now:MM/dd/yyyy HH:mm:ss K}] Exception caught for context: {context}"
            };

            if (!string.IsNullOrEmpty(ex.Message))
            {
                lines.Add("  Message:");
                lines.Add(IndentString(ex.Message));
            }

            if (!string.IsNullOrEmpty(ex.Source))
            {
                lines.Add("  Source:");
                lines.Add(IndentString(ex.Source));
            }

            if (!string.IsNullOrEmpty(ex.StackTrace))
            {
                lines.Add("  Trace:");
                lines.Add(IndentString(ex.StackTrace));
            }

            Logger.PushLines(lines.ToArray());
        }

        /// <summary>
        /// Indents the first line, and every line after a newline, by four spaces.
        /// </summary>
        private static string IndentString(string input)
        {
            return "    " + input.Replace("\n", "\n    ");
        }

        /// <summary>
        /// Pairs a band's label text with its numeric frequency in hertz, parsed once in the
        /// constructor.
        /// </summary>
        private struct FrequencyValue
        {
            public double frequency;
            public string label;

            public FrequencyValue(string label)
            {
                this.label = label;

                // The suffix decides the scale: "25 Hz" gives 25 and "1.25 kHz" gives 1250. A kHz
                // label does not match this first branch because " Hz" includes the leading space.
                // Any other label throws, which fails GetFrequencies.
                if (label.EndsWith(" Hz"))
                {
                    frequency = double.Parse(label.Substring(0, label.Length - 3));
                }
                else if (label.EndsWith(" kHz"))
                {
                    frequency = 1000.0 * double.Parse(label.Substring(0, label.Length - 4));
                }
                else
                {
                    throw new Exception("Unable to pase Frequency Label: " + label);
                }
            }
        }
    }
}
