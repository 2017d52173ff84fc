// Stand-in for UnityEngine.Microphone (Unity engine): one stand-in device whose name carries the pod's microphone tag
// (BRIRIZA_WPOD), which the app looks for. Recording fills no sound: the clip stays silent unless a test writes into it
// with AudioClip.SetData, and the write position follows the simulated clock.
using System;

namespace UnityEngine
{
    public static class Microphone
    {
        private const string DeviceName = "BRIRIZA_WPOD Microphone (stand-in)";

        private static double startTime;
        private static bool looping;

        public static string[] devices => new[] { DeviceName };

        // Host hook (not Unity API): the clip being recorded into, or null when the microphone is off.
        public static AudioClip CurrentClip { get; private set; }

        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            CurrentClip = new AudioClip(Math.Max(1, lengthSec) * frequency, 1, frequency) { name = "Microphone" };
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

        private static long RecordedFrames()
        {
            // The small margin keeps rounding in the summed frame times from losing a sample at whole seconds.
            return (long)Math.Max(0.0, (Time.timeAsDouble - startTime) * CurrentClip.frequency + 1e-6);
        }
    }
}
