/*
 * Controls a single serial-connected audio device ("pod") through static state: `Initialize` opens
 * one `SerialPodStream`, and every other member reads or changes the device through that shared
 * stream until `Release` disposes it. Most setters are extension methods on
 * `PodStateBatchUpdater`. They compare each wanted value with the stream's last known device state
 * and queue only the keys that differ, so a batch sent later carries just the changes. Muting
 * skips the batch and goes straight to the stream. `TranslateKey` converts between `PodKey` values
 * and their two-letter wire codes in both directions.
 */
using RALNOFEN.Audio;
using RALNOFEN.Audio.Audiometry;
using RALNOFEN.IO;
using RALNOFEN.Mathematics;
using RALNOFEN.Settings;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading.Tasks;
using UnityEngine;
using static RALNOFEN.IO.NativeMethods;

namespace Stimuli.Pod
{
    public static class PodManager
    {
        /// <summary>
        /// True as soon as a stream object has been assigned, which happens before that stream's
        /// own handshake has finished.
        /// </summary>
        public static bool Initialized { get { return (podStream != null); } }
        
        /// <summary>
        /// Maps each result to text for the user; an unhandled value is logged as an error and
        /// yields an empty string.
        /// </summary>
        public static string InitializeResultDescription(InitializeResult result)
        {
            switch (result)
            {
                case InitializeResult.Success:
                    return "Succesfully connected to the pod.";

                case InitializeResult.NoPairedPodFound:
                    return "Could not find a paired pod.";

                case InitializeResult.PairedPodServiceError:
                    return "Unexpected error when inspecting the pod connection.\n\nTry unpairing and pairing it again.";

                case InitializeResult.PairedPodCouldNotConnect:
                    return "Could not connect to the pod.\n\nCheck if the pod is on and try again.";

                case InitializeResult.ComPortFailed:
                    return "Failed to connect to the pod serial port.";

                case InitializeResult.InternalError:
                    return "Unexpected error while connecting to the Pod.\n\nTry unpairing and pairing it again.";

                default:
                    Debug.LogError($"Unexpected result: {result}");
                    return "";
            }
        }

        /// <summary>
        /// Lists the serial port names currently visible to the system, with no check that any of
        /// them is a pod.
        /// </summary>
        public static string[] GetPorts()
        {
            return SerialPort.GetPortNames();
        }

        /// <summary>
        /// Builds the reverse key table, then connects on a thread-pool task. Calling it again
        /// after success returns `Success` without reconnecting. Any exception from the connect
        /// path is logged and reported as `InternalError`, with the stream cleared so `Initialized`
        /// reads false.
        /// </summary>
        public static async Task<InitializeResult> Initialize(int baudRate = 9600)
        {
            if (Initialized) { return InitializeResult.Success; }


            // Populate the dictionary to assist converting pod commands and data:
            PopulateDictionary();


            // Initialize the pod:
            try
            {
                // `Task.Run` moves `TryConnectPod`, which runs synchronously before its first
                // await, off the caller's thread; awaiting it rethrows any exception into the
                // catch below.
                return await Task.Run(async () =>
                {
                    return await InitializeInternal(baudRate);
                });
            }
            catch (Exception ex)
            {
                Debug.LogError($"Exception: {ex}");

                // A partly built stream may exist when the exception came from its handshake, so
                // it is disposed and nulled to keep `Initialized` honest.
                podStream?.Dispose();
                podStream = null;

                return InitializeResult.InternalError;
            }
        }
        /// <summary>
        /// Turns the `TryConnectPod` status into an `InitializeResult`. Only on success does it
        /// build the stream on the reported COM port, passing `MessageReceived` as the callback and
        /// the "PodLogging" setting.
        /// </summary>
        private static async Task<InitializeResult> InitializeInternal(int baudRate)
        {
            ConnectPodResult connectPodResult = TryConnectPod();

            switch (connectPodResult.status)
            {
                case ConnectPodStatus.NoPairedPodFound:
                    return InitializeResult.NoPairedPodFound;

                case ConnectPodStatus.PairedPodServiceError:
                    return InitializeResult.PairedPodServiceError;

                case ConnectPodStatus.PairedPodCouldNotConnect:
                    return InitializeResult.PairedPodCouldNotConnect;

                // Placing `default` before the `Success` case does not change matching; C# picks
                // the case by value, not by order.
                default:
                    Debug.LogError($"Unkown status: {connectPodResult.status}");
                    return InitializeResult.InternalError;

                case ConnectPodStatus.Success:
                    string port = connectPodResult.comPort;
                    Debug.Log($"Pod port: {port}");

                    // From this assignment onward `Initialized` is true, even while the handshake
                    // awaited below is still pending.
                    podStream = new SerialPodStream(port, baudRate, MessageReceived, BaseSettingsMenu.GetSettingBool("PodLogging"));

                    // The task completes when initialization completes:
                    if (await podStream.Initialize())
                    {
                        return InitializeResult.Success;
                    }
                    else
                    {
                        // A failed handshake leaves no stream behind, so a later `Initialize` call
                        // tries a fresh connection.
                        podStream?.Dispose();
                        podStream = null;

                        return InitializeResult.ComPortFailed;
                    }
            }
        }

        /// <summary>
        /// Safe to call when not initialized. Afterwards every helper here becomes a no-op until
        /// `Initialize` succeeds again.
        /// </summary>
        public static void Release()
        {
            if (podStream != null)
            {
                podStream.Dispose();
                podStream = null;
            }
        }

        /// <summary>
        /// Callback handed to the stream for incoming text; it only logs the text.
        /// </summary>
        public static void MessageReceived(string message)
        {
            Debug.Log($"Pod Message: {message}");
        }

        /// <summary>
        /// Reverse map from wire code to `PodKey`. It is filled only by `Initialize`, so string
        /// lookups made before that return `PodKey.MAX`.
        /// </summary>
        private static readonly Dictionary<string, PodKey> podKeyDeserializationDict = new Dictionary<string, PodKey>();
        private static void PopulateDictionary()
        {
            // Filled at most once; repeated `Initialize` calls would otherwise hit
            // `Dictionary.Add` with duplicate codes and throw.
            if (podKeyDeserializationDict.Count > 0) { return; }

            PodKey countKey = PodKey.FirmwareVersion;
            // Walks the enum from `FirmwareVersion` while its integer value is below 33. Every key
            // in that range needs a distinct code from `TranslateKey`, or `Add` throws.
            while ((int)countKey < 33)
            {
                podKeyDeserializationDict.Add(TranslateKey(countKey), countKey);
                countKey += 1;
            }
        }

        /// <summary>
        /// The one shared connection; null means not connected. All helpers below read its cached
        /// per-channel state to decide what to send.
        /// </summary>
        private static SerialPodStream podStream = null;

        /// <summary>
        /// Silently does nothing when no pod is connected.
        /// </summary>
        public static async Task DumpInfoAsync()
        {
            if (!Initialized)
            {
                return;
            }

            await podStream.DumpInfo();
        }

        /// <summary>
        /// Sends mute changes directly, because `PodStateBatchUpdater.Add` rejects mute keys. A
        /// channel is sent only when both its cached mute state differs and it is selected. The
        /// resulting updates, zero to two, run concurrently and are awaited together.
        /// </summary>
        public static async Task SetMuteStateAsync(AudioChannel channel, bool mute)
        {
            if (!Initialized)
            {
                return;
            }

            List<Task> awaitList = new List<Task>();

            if (podStream.LeftMute != mute)
            {
                if (channel == AudioChannel.Left || channel == AudioChannel.Both)
                {
                    awaitList.Add(podStream.UpdateStateAsync(PodKey.LeftMute, mute));
                }
            }

            if (podStream.RightMute != mute)
            {
                if (channel == AudioChannel.Right || channel == AudioChannel.Both)
                {
                    awaitList.Add(podStream.UpdateStateAsync(PodKey.RightMute, mute));
                }
            }

            if (awaitList.Count > 0)
            {
                await Task.WhenAll(awaitList);
            }
        }

        /// <summary>
        /// Sends one key/value directly without the mute bracketing a batch applies; when not
        /// connected it returns an already completed task.
        /// </summary>
        public static Task UpdatePodValueAsync(PodKey key, int value)
        {
            if (!Initialized)
            {
                return Task.CompletedTask;
            }

            return podStream.UpdateStateAsync(key, value, false);
        }

        /// <summary>
        /// The updater captures whatever stream exists now, so it should be created after a
        /// successful `Initialize`.
        /// </summary>
        public static PodStateBatchUpdater CreateBatchUpdater()
        {
            return new PodStateBatchUpdater(podStream);
        }

        /// <summary>
        /// Dispatches to one of the three filter setups based on the calibration set in
        /// `constraints`, passing `constraints.frequency` for tonal and narrowband.
        /// </summary>
        public static void PrepareFilters(this PodStateBatchUpdater batchUpdater, AudioChannel channel, PresentationConstraints constraints)
        {
            // A null `constraints` falls through `??` straight to the broadband case, so the
            // `default` branch only runs with non-null constraints.
            switch (constraints?.calibrationSet ?? AudiometricCalibration.CalibrationSet.Broadband)
            {
                case AudiometricCalibration.CalibrationSet.Tonal:
                    batchUpdater.PrepareToneFilter(channel, constraints.frequency);
                    break;

                case AudiometricCalibration.CalibrationSet.Narrowband:
                    batchUpdater.PrepareNarrowbandFilter(channel, constraints.frequency);
                    break;

                // An unknown set is logged and then handled as broadband via `goto case`.
                default:
                    Debug.LogError($"Unexpected CalibrationSet: {constraints.calibrationSet}");
                    goto case AudiometricCalibration.CalibrationSet.Broadband;
                case AudiometricCalibration.CalibrationSet.Broadband:
                    batchUpdater.PrepareBroadbandFilter(channel);
                    break;
            }
        }

        /// <summary>
        /// Queues a tone filter at `frequency` with preamp gain -20 on the selected channels,
        /// adding only the keys whose cached values differ.
        /// </summary>
        public static void PrepareToneFilter(this PodStateBatchUpdater batchUpdater, AudioChannel channel, double frequency)
        {
            if (!Initialized) { return; }

            // The cast truncates toward zero, so 1000.9 becomes 1000.
            int freqInt = (int)frequency;

            if (channel == AudioChannel.Left || channel == AudioChannel.Both)
            {
                bool setFreq = false;

                // Changing the filter type also forces the frequency to be resent, even when the
                // cached frequency already matches.
                if (podStream.LeftFilterType != (int)HPMPFilter.PodHPMPFilter.Tone)
                {
                    setFreq = true;
                    batchUpdater.Add(PodKey.LeftFilterType, (int)HPMPFilter.PodHPMPFilter.Tone);
                }

                if (setFreq || podStream.LeftFilterFreq != freqInt)
                {
                    batchUpdater.Add(PodKey.LeftFilterFreq, freqInt);
                }

                // The tone setup always uses preamp gain -20, whereas the narrowband and broadband
                // setups use 0.
                if (podStream.LeftPreampGain != -20)
                {
                    batchUpdater.Add(PodKey.LeftPreampGain, -20);
                }
            }

            if (channel == AudioChannel.Right || channel == AudioChannel.Both)
            {
                bool setFreq = false;

                if (podStream.RightFilterType != (int)HPMPFilter.PodHPMPFilter.Tone)
                {
                    setFreq = true;
                    batchUpdater.Add(PodKey.RightFilterType, (int)HPMPFilter.PodHPMPFilter.Tone);
                }

                if (setFreq || podStream.RightFilterFreq != freqInt)
                {
                    batchUpdater.Add(PodKey.RightFilterFreq, freqInt);
                }

                if (podStream.RightPreampGain != -20)
                {
                    batchUpdater.Add(PodKey.RightPreampGain, -20);
                }
            }
        }

        /// <summary>
        /// Same pattern as `PrepareToneFilter`, but with the narrowband filter type and preamp gain
        /// 0.
        /// </summary>
        public static void PrepareNarrowbandFilter(this PodStateBatchUpdater batchUpdater, AudioChannel channel, double frequency)
        {
            if (!Initialized) { return; }

            int freqInt = (int)frequency;
            if (channel == AudioChannel.Left || channel == AudioChannel.Both)
            {
                bool setFreq = false;

                if (podStream.LeftFilterType != (int)HPMPFilter.PodHPMPFilter.Narrowband)
                {
                    setFreq = true;
                    batchUpdater.Add(PodKey.LeftFilterType, (int)HPMPFilter.PodHPMPFilter.Narrowband);
                }

                if (setFreq || podStream.LeftFilterFreq != freqInt)
                {
                    batchUpdater.Add(PodKey.LeftFilterFreq, freqInt);
                }

                if (podStream.LeftPreampGain != 0)
                {
                    batchUpdater.Add(PodKey.LeftPreampGain, 0);
                }
            }

            if (channel == AudioChannel.Right || channel == AudioChannel.Both)
            {
                bool setFreq = false;

                if (podStream.RightFilterType != (int)HPMPFilter.PodHPMPFilter.Narrowband)
                {
                    setFreq = true;
                    batchUpdater.Add(PodKey.RightFilterType, (int)HPMPFilter.PodHPMPFilter.Narrowband);
                }

                if (setFreq || podStream.RightFilterFreq != freqInt)
                {
                    batchUpdater.Add(PodKey.RightFilterFreq, freqInt);
                }

                if (podStream.RightPreampGain != 0)
                {
                    batchUpdater.Add(PodKey.RightPreampGain, 0);
                }
            }
        }

        /// <summary>
        /// The broadband setup sends no frequency, only the filter type and a preamp gain of 0.
        /// </summary>
        public static void PrepareBroadbandFilter(this PodStateBatchUpdater batchUpdater, AudioChannel channel)
        {
            if (!Initialized) { return; }

            if (channel == AudioChannel.Left || channel == AudioChannel.Both)
            {
                if (podStream.LeftFilterType != (int)HPMPFilter.PodHPMPFilter.Broadband)
                {
                    batchUpdater.Add(PodKey.LeftFilterType, (int)HPMPFilter.PodHPMPFilter.Broadband);
                }

                if (podStream.LeftPreampGain != 0)
                {
                    batchUpdater.Add(PodKey.LeftPreampGain, 0);
                }
            }

            if (channel == AudioChannel.Right || channel == AudioChannel.Both)
            {
                if (podStream.RightFilterType != (int)HPMPFilter.PodHPMPFilter.Broadband)
                {
                    batchUpdater.Add(PodKey.RightFilterType, (int)HPMPFilter.PodHPMPFilter.Broadband);
                }

                if (podStream.RightPreampGain != 0)
                {
                    batchUpdater.Add(PodKey.RightPreampGain, 0);
                }
            }
        }
        
        /// <summary>
        /// Queues the pulsing flag per selected channel, skipping channels whose cached flag
        /// already matches.
        /// </summary>
        public static void SetPulsing(this PodStateBatchUpdater batchUpdater, AudioChannel channel, bool pulsing)
        {
            if (!Initialized) { return; }

            if (channel == AudioChannel.Both || channel == AudioChannel.Left)
            {
                if (podStream.LeftPulsing != pulsing)
                {
                    batchUpdater.Add(PodKey.LeftPulsing, pulsing);
                }
            }

            if (channel == AudioChannel.Both || channel == AudioChannel.Right)
            {
                if (podStream.RightPulsing != pulsing)
                {
                    batchUpdater.Add(PodKey.RightPulsing, pulsing);
                }
            }
        }

        /// <summary>
        /// Converts dB to tenths of a dB and limits the result to 0..1599. For example, 35.27
        /// becomes 352.7 and rounds to 353; 200 becomes 2000 and is clamped to 1599.
        /// </summary>
        public static void SetAttenuation(this PodStateBatchUpdater batchUpdater, AudioChannel channel, double attenuation)
        {
            if (!Initialized) { return; }

            // `Math.Round` rounds midpoints to even by default, so 0.25 dB gives 2.5, which
            // becomes 2, not 3.
            int attenInt = GeneralMath.Clamp((int)Math.Round(attenuation * 10), 0, 1599); // Attenuation in 10ths of a dB.
            // NaN is forced to the top of the range after the clamp, so a NaN input ends up as
            // 1599.
            if (Double.IsNaN(attenuation))
            {
                attenInt = 1599;
            }

            // The cache check happens before the channel check; the effect is the same, since both
            // must hold to queue the key.
            if (podStream.LeftAttenuation != attenInt)
            {
                if (channel == AudioChannel.Left || channel == AudioChannel.Both)
                {
                    batchUpdater.Add(PodKey.LeftAttenuation, attenInt);
                }
            }

            if (podStream.RightAttenuation != attenInt)
            {
                if (channel == AudioChannel.Right || channel == AudioChannel.Both)
                {
                    batchUpdater.Add(PodKey.RightAttenuation, attenInt);
                }
            }
        }

        /// <summary>
        /// The device value is twice the requested gain, rounded. A request of 3.3 gives 6.6, which
        /// rounds to 7 and is logged as 3.5.
        /// </summary>
        public static void SetGain(this PodStateBatchUpdater batchUpdater, AudioChannel channel, double gain)
        {
            if (!Initialized) { return; }

            int gainInt = (int)Math.Round(2 * gain);
            
            Debug.Log($"Setting {channel} channel gain to {(double)gainInt / 2}");

            if (podStream.LeftPreampGain != gainInt)
            {
                if (channel == AudioChannel.Left || channel == AudioChannel.Both)
                {
                    batchUpdater.Add(PodKey.LeftPreampGain, gainInt);
                }
            }

            if (podStream.RightPreampGain != gainInt)
            {
                if (channel == AudioChannel.Right || channel == AudioChannel.Both)
                {
                    batchUpdater.Add(PodKey.RightPreampGain, gainInt);
                }
            }
        }

        /// <summary>
        /// Queues the audio source as its integer value for each selected channel whose cached
        /// source differs.
        /// </summary>
        public static void SetSource(this PodStateBatchUpdater batchUpdater, AudioChannel channel, PodAudioSource source)
        {
            if (!Initialized) { return; }

            if (channel == AudioChannel.Left || channel == AudioChannel.Both)
            {
                if (podStream.LeftSource != source)
                {
                    batchUpdater.Add(PodKey.LeftSource, (int)source);
                }
            }

            if (channel == AudioChannel.Right || channel == AudioChannel.Both)
            {
                if (podStream.RightSource != source)
                {
                    batchUpdater.Add(PodKey.RightSource, (int)source);
                }
            }
        }

        /// <summary>
        /// Sets up the internal oscillator in one batch: sine frequency, and per selected channel
        /// gain 0, oscillator source, attenuation, pulsing, and a narrowband filter at the same
        /// frequency. Pulse timings are included when positive.
        /// </summary>
        public static void SetPodOscillatorFeatures(this PodStateBatchUpdater batchUpdater, AudioChannel channel, double frequency, double attenuation,
                                                    bool pulse, int pulsePresentTimeMS, int pulseMuteTimeMS)
        {
            if (!Initialized) { return; }

            // The sine frequency is one shared value, queued regardless of `channel`; comparing
            // the double with the cached value can queue a truncated value equal to the cache,
            // e.g. 1000.5 against 1000.
            if (podStream.SineFreq != frequency)
            {
                batchUpdater.Add(PodKey.SineFreq, (int)frequency);
            }

            // Same conversion as in `SetAttenuation`: tenths of a dB, clamped to 0..1599, with NaN
            // mapped to 1599.
            int attenInt = GeneralMath.Clamp((int)Math.Round(attenuation * 10), 0, 1599); // Attenuation in 10ths of a dB.
            if (Double.IsNaN(attenuation))
            {
                attenInt = 1599;
            }

            if (channel == AudioChannel.Left || channel == AudioChannel.Both)
            {
                if (podStream.LeftPreampGain != 0)
                {
                    batchUpdater.Add(PodKey.LeftPreampGain, 0);
                }

                if (podStream.LeftSource != PodAudioSource.Oscillator)
                {
                    batchUpdater.Add(PodKey.LeftSource, (int)PodAudioSource.Oscillator);
                }

                if (podStream.LeftAttenuation != attenInt)
                {
                    batchUpdater.Add(PodKey.LeftAttenuation, attenInt);
                }

                if (podStream.LeftPulsing != pulse)
                {
                    // Pulsing goes in as 1 or 0 through the integer `Add` overload.
                    batchUpdater.Add(PodKey.LeftPulsing, pulse ? 1 : 0);
                }

                bool setFreq = false;
                if (podStream.LeftFilterType != (int)HPMPFilter.PodHPMPFilter.Narrowband)
                {
                    setFreq = true;
                    batchUpdater.Add(PodKey.LeftFilterType, (int)HPMPFilter.PodHPMPFilter.Narrowband);
                }

                if (setFreq || podStream.LeftFilterFreq != frequency)
                {
                    batchUpdater.Add(PodKey.LeftFilterFreq, (int)frequency);
                }
            }

            if (channel == AudioChannel.Right || channel == AudioChannel.Both)
            {
                if (podStream.RightPreampGain != 0)
                {
                    batchUpdater.Add(PodKey.RightPreampGain, 0);
                }

                if (podStream.RightSource != PodAudioSource.Oscillator)
                {
                    batchUpdater.Add(PodKey.RightSource, (int)PodAudioSource.Oscillator);
                }

                if (podStream.RightAttenuation != attenInt)
                {
                    batchUpdater.Add(PodKey.RightAttenuation, attenInt);
                }

                if (podStream.RightPulsing != pulse)
                {
                    batchUpdater.Add(PodKey.RightPulsing, pulse ? 1 : 0);
                }

                bool setFreq = false;
                if (podStream.RightFilterType != (int)HPMPFilter.PodHPMPFilter.Narrowband)
                {
                    setFreq = true;
                    batchUpdater.Add(PodKey.RightFilterType, (int)HPMPFilter.PodHPMPFilter.Narrowband);
                }

                if (setFreq || podStream.RightFilterFreq != frequency)
                {
                    batchUpdater.Add(PodKey.RightFilterFreq, (int)frequency);
                }
            }

            // Zero or negative times leave the current timing unchanged. Others become 10 ms steps
            // clamped to 20..1000: 250 ms gives 25, and 100 ms gives 10, which is raised to 20.
            if (pulsePresentTimeMS > 0)
            {
                int timeInt = (int)Math.Round((double)pulsePresentTimeMS / 10); // Expressed in increments of 10ms
                timeInt = GeneralMath.Clamp(timeInt, 20, 1000);

                if (podStream.PulsePresentTime != timeInt)
                {
                    batchUpdater.Add(PodKey.PulsePresentTime, timeInt);
                }
            }

            if (pulseMuteTimeMS > 0)
            {
                int timeInt = (int)Math.Round((double)pulseMuteTimeMS / 10); // Expressed in increments of 10ms
                timeInt = GeneralMath.Clamp(timeInt, 20, 1000);

                if (podStream.PulseMuteTime != timeInt)
                {
                    batchUpdater.Add(PodKey.PulseMuteTime, timeInt);
                }
            }
        }

        /// <summary>
        /// Returns the two-letter code used on the wire for each key. An unlisted key is logged and
        /// yields an empty string.
        /// </summary>
        public static string TranslateKey(PodKey key)
        {
            switch (key)
            {
                case PodKey.FirmwareVersion:
                    return "FV";
                case PodKey.RightMute:
                    return "RM";
                case PodKey.LeftMute:
                    return "LM";
                case PodKey.RightPulsing:
                    return "RP";
                case PodKey.LeftPulsing:
                    return "LP";
                case PodKey.RightSource:
                    return "RS";
                case PodKey.LeftSource:
                    return "LS";
                case PodKey.RightAttenuation:
                    return "RA";
                case PodKey.LeftAttenuation:
                    return "LA";
                case PodKey.RightFilterType:
                    return "RT";
                case PodKey.LeftFilterType:
                    return "LT";
                case PodKey.RightPreampGain:
                    return "RG";
                case PodKey.LeftPreampGain:
                    return "LG";
                case PodKey.RightFilterFreq:
                    return "RF";
                case PodKey.LeftFilterFreq:
                    return "LF";
                case PodKey.SineFreq:
                    return "SF";
                case PodKey.MicSelect:
                    return "MS";
                case PodKey.MemoryStoreIndex:
                    return "MI";
                case PodKey.MemoryStoreValue:
                    return "MV";
                case PodKey.MemoryAutoIndex:
                    return "MA";
                case PodKey.SetSync:
                    return "SS";
                case PodKey.PulsePresentTime:
                    return "PP";
                case PodKey.PulseMuteTime:
                    return "PM";
                case PodKey.LowerAttenuationLimit:
                    return "LL";
                case PodKey.UpperAttenuationLimit:
                    return "UL";
                case PodKey.SineFreqCal:
                    return "SC";
                case PodKey.RightFreqCal:
                    return "RC";
                case PodKey.LeftFreqCal:
                    return "LC";
                case PodKey.RightVUMeter:
                    return "RV";
                case PodKey.LeftVUMeter:
                    return "LV";
                case PodKey.DialCount:
                    return "DC";
                case PodKey.KeysRead:
                    return "KR";
                case PodKey.DialReset:
                    return "DR";
                default:
                    Debug.LogError($"Unexpected Podkey: {key}");
                    return "";
            }
        }

        /// <summary>
        /// Reverse lookup through the dictionary; an unknown code, or a lookup before `Initialize`,
        /// is logged and yields `PodKey.MAX`.
        /// </summary>
        public static PodKey TranslateKey(string key)
        {
            if (podKeyDeserializationDict.TryGetValue(key, out PodKey val))
            {
                return val;
            }
            else
            {
                Debug.LogError("Unexpected Podkey: " + key);
                return PodKey.MAX;
            }
        }

        /// <summary>
        /// `Pass` is an alias with the same value as `Success`, so the two compare equal.
        /// </summary>
        public enum InitializeResult { Success, Pass = Success, NoPairedPodFound, PairedPodServiceError, PairedPodCouldNotConnect, ComPortFailed, InternalError }
    }
}
