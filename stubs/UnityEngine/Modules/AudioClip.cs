// Stand-in for UnityEngine.AudioClip (Unity engine): interleaved float samples in memory. Reads and writes wrap around the
// end of the clip, as a looping microphone recording needs.
using System;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        private readonly float[] data;

        // One second of mono silence at 44.1 kHz, for placeholder assets.
        internal AudioClip()
            : this(44100, 1, 44100)
        {
        }

        internal AudioClip(int samples, int channels, int frequency)
        {
            this.samples = Math.Max(1, samples);
            this.channels = Math.Max(1, channels);
            this.frequency = Math.Max(1, frequency);
            data = new float[this.samples * this.channels];
        }

        // Sample frames per channel.
        public int samples { get; }
        public int channels { get; }
        public int frequency { get; }

        public float length => samples / (float)frequency;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip(lengthSamples, channels, frequency) { name = name };
        }

        // Fills 'buffer' with interleaved samples starting at frame 'offsetSamples'.
        public bool GetData(float[] buffer, int offsetSamples)
        {
            if (buffer == null)
            {
                return false;
            }
            int start = Wrap(offsetSamples * channels);
            for (int i = 0; i < buffer.Length; i++)
            {
                buffer[i] = data[(start + i) % data.Length];
            }
            return true;
        }

        // Writes interleaved samples starting at frame 'offsetSamples' (how a test feeds a microphone recording).
        public bool SetData(float[] buffer, int offsetSamples)
        {
            if (buffer == null)
            {
                return false;
            }
            int start = Wrap(offsetSamples * channels);
            for (int i = 0; i < buffer.Length; i++)
            {
                data[(start + i) % data.Length] = buffer[i];
            }
            return true;
        }

        private int Wrap(int index)
        {
            int wrapped = index % data.Length;
            return wrapped < 0 ? wrapped + data.Length : wrapped;
        }
    }
}
