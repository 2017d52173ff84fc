// Stand-in for UnityEngine.Microphone (Unity engine): one stand-in device whose name carries the pod's microphone tag
// (BRIRIZA_WPOD), which the app looks for. What it records is the WAV file (16-bit PCM or 32-bit float) that the setting
// PROGRAM_MICROPHONE names, played over and over from the start of the recording (its channels mixed, its rate matched
// to the clip's); silence when unset. The write position follows the simulated clock.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class Microphone
    {
        private const string DeviceName = "BRIRIZA_WPOD Microphone (stand-in)";

        // Setting (not Unity API): the WAV file the microphone records.
        private const string InputVariable = "PROGRAM_MICROPHONE";

        private static double startTime;
        private static bool looping;

        public static string[] devices => new[] { DeviceName };

        // Host hook (not Unity API): the clip being recorded into, or null when the microphone is off.
        public static AudioClip CurrentClip { get; private set; }

        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            CurrentClip = new AudioClip(Math.Max(1, lengthSec) * frequency, 1, frequency) { name = "Microphone" };
            string wav = Environment.GetEnvironmentVariable(InputVariable);
            if (!string.IsNullOrWhiteSpace(wav))
            {
                CurrentClip.SetData(Record(File.ReadAllBytes(wav), CurrentClip.samples, CurrentClip.frequency), 0);
            }
            looping = loop;
            startTime = Time.timeAsDouble;
            return CurrentClip;
        }

        public static void End(string deviceName)
        {
            CurrentClip = null;
        }

        // The frame the recording writes next: wraps for a looping recording, stops at the end otherwise.
        public static int GetPosition(string deviceName)
        {
            if (CurrentClip == null)
            {
                return 0;
            }
            long frames = RecordedFrames();
            return looping ? (int)(frames % CurrentClip.samples) : (int)Math.Min(frames, CurrentClip.samples);
        }

        // The WAV's mono samples at the given rate, repeated to fill 'frames'.
        private static float[] Record(byte[] wav, int frames, int frequency)
        {
            int channels = 1, rate = frequency, format = 1, bits = 16, offset = 12;
            while (offset + 8 <= wav.Length)
            {
                string id = Encoding.ASCII.GetString(wav, offset, 4);
                int size = BitConverter.ToInt32(wav, offset + 4);
                if (id == "fmt ")
                {
                    format = BitConverter.ToInt16(wav, offset + 8);
                    channels = BitConverter.ToInt16(wav, offset + 10);
                    rate = BitConverter.ToInt32(wav, offset + 12);
                    bits = BitConverter.ToInt16(wav, offset + 22);
                }
                else if (id == "data")
                {
                    int width = bits / 8;
                    int count = Math.Min(size, wav.Length - offset - 8) / (width * channels);
                    var samples = new float[frames];
                    for (int i = 0; count > 0 && i < frames; i++)
                    {
                        int frame = (int)((long)i * rate / frequency % count);
                        for (int c = 0; c < channels; c++)
                        {
                            int at = offset + 8 + (frame * channels + c) * width;
                            samples[i] += (format == 3 ? BitConverter.ToSingle(wav, at) : BitConverter.ToInt16(wav, at) / 32768f) / channels;
                        }
                    }
                    return samples;
                }
                offset += 8 + size + (size & 1);
            }
            throw new InvalidDataException("No sound data in the microphone's WAV file.");
        }

        private static long RecordedFrames()
        {
            // The small margin keeps rounding in the summed frame times from losing a sample at whole seconds.
            return (long)Math.Max(0.0, (Time.timeAsDouble - startTime) * CurrentClip.frequency + 1e-6);
        }
    }
}
