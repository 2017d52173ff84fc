/*
 * Tests the basic stream operations: the frequency and RMS of a synthesized sine, lowpass
 * attenuation, Hann window edges, the lengths and sums from concatenating and mixing, and a WAV
 * save/load round trip. Nested classes group the tests by topic and share the outer static
 * helpers. Every test builds its own streams. Only the WAV test touches disk, and it deletes its
 * temp file in finally.
 */
using System;
using System.IO;
using System.Linq;
using RALNOFEN.Audio;
using RALNOFEN.Audio.Filters;
using RALNOFEN.Audio.Windowing;
using Xunit;

namespace Program.Tests
{
    public class AudioStreamTests
    {
        private static float[] ReadAll(IBGCStream stream) => RALNOFENStream.ReadAll(stream);

        private static double Rms(IBGCStream stream) => RALNOFENStream.MeasureChannelRMS(stream)[0];

        /// <summary>
        /// A mono clip of constant 1s; no rate is passed, so the constructor's default is used.
        /// </summary>
        private static SimpleAudioClip Ones(int samples) => new SimpleAudioClip(Enumerable.Repeat(1f, samples).ToArray(), 1);

        public class Synthesis
        {
            [Fact]
            public void ToneHasItsFrequencyAndRms()
            {
                // A 1000 Hz tone of amplitude 0.5, cut to 44100 samples.
                IBGCStream tone = new SineWave(0.5, 1000.0).Truncate(44100);
                float[] samples = ReadAll(tone);

                int crossings = 0;
                for (int i = 1; i < samples.Length; i++)
                {
                    // Counts sign changes. A 1000 Hz tone crosses zero twice per cycle, so about
                    // 2000 crossings are expected, and 1998–2002 allows for the edges.
                    if ((samples[i - 1] < 0f) != (samples[i] < 0f))
                    {
                        crossings++;
                    }
                }

                Assert.InRange(crossings, 1998, 2002);
                // The RMS of a sine is its amplitude divided by √2, here 0.5/√2 ≈ 0.354.
                Assert.Equal(0.5 / Math.Sqrt(2.0), Rms(tone), 3);
                double[] psd = PowerSpectralDensity.Decompose(samples, 12);
                int peak = Array.IndexOf(psd, psd.Max());
                // The strongest spectral bin must be the bin that GetComplexFrequencySample gives
                // for 1000 Hz at size 4096.
                Assert.Equal(FrequencyDomain.GetComplexFrequencySample(4096, 1000.0), peak, 0);
            }
        }

        public class Filters
        {
            [Fact]
            public void LowpassPassesLowToneAndAttenuatesHighTone()
            {
                // Q = √0.5 gives a Butterworth response with its cutoff at 1000 Hz; 200 Hz lies
                // well inside the passband and 8000 Hz lies three octaves above the cutoff.
                double low = Rms(new SineWave(1.0, 200.0).BiQuadLowpassFilter(1000.0, Math.Sqrt(0.5)).Truncate(44100));
                double high = Rms(new SineWave(1.0, 8000.0).BiQuadLowpassFilter(1000.0, Math.Sqrt(0.5)).Truncate(44100));

                // The input sine has amplitude 1, so its RMS is √0.5; the low tone must keep
                // within 5% of that, and the high tone must fall more than 30 dB below it.
                Assert.InRange(low / Math.Sqrt(0.5), 0.95, 1.05);
                Assert.True(20.0 * Math.Log10(high / Math.Sqrt(0.5)) < -30.0);
            }
        }

        public class Windowing
        {
            [Fact]
            public void WindowRampsUpAndDownAtTheEdges()
            {
                // Hann ramps of 100 samples at each end of a 1000-sample clip.
                float[] samples = ReadAll(Ones(1000).Window(Function.Hann, 100));

                Assert.Equal(0f, samples[0], 5);
                // Halfway up the rising ramp the gain is 0.5.
                Assert.Equal(0.5f, samples[50], 5);
                Assert.Equal(1f, samples[100], 5);
                Assert.Equal(1f, samples[500], 5);
                Assert.Equal(0f, samples[999], 5);
                // Near the end the falling ramp keeps decreasing toward 0.
                Assert.True(samples[949] < samples[899]);
            }
        }

        public class Combining
        {
            [Fact]
            public void ConcatenationLastsTheSumOfItsParts()
            {
                StreamConcatenator sequence = new StreamConcatenator(Ones(100), new SilenceStream(1, 50));
                // 100 ones, then 50 silent samples, then 30 more ones appended: 180 samples in
                // all.
                sequence.AddStream(Ones(30));

                float[] samples = ReadAll(sequence);

                Assert.Equal(180, sequence.ChannelSamples);
                Assert.Equal(180, samples.Length);
                Assert.Equal(1f, samples[99]);
                // Sample 120 lies inside the silent part, which covers samples 100–149.
                Assert.Equal(0f, samples[120]);
                Assert.Equal(1f, samples[179]);
            }

            [Fact]
            public void AddingLastsTheLongestAndSumsSamples()
            {
                // The mix lasts as long as its longest input, 100 samples; samples 0–29 add up to
                // 2 and the rest stay at 1.
                StreamAdder mix = new StreamAdder(new IBGCStream[] { Ones(100) });
                mix.AddStream(Ones(30));

                float[] samples = ReadAll(mix);

                Assert.Equal(100, mix.ChannelSamples);
                Assert.Equal(2f, samples[10]);
                Assert.Equal(1f, samples[50]);
            }
        }

        public class WaveFiles
        {
            [Fact]
            public void WavRoundTripKeepsChannelsRateAndSamples()
            {
                float[] original = new float[400];
                for (int i = 0; i < original.Length; i++)
                {
                    original[i] = (float)Math.Sin(i * 0.1) * 0.8f;
                }

                string path = Path.Combine(Path.GetTempPath(), "audio-test-" + Guid.NewGuid() + ".wav");
                try
                {
                    // Saved as 2 channels; the check below expects the loaded sample count to
                    // equal the original array length of 400.
                    Assert.True(WaveEncoding.SaveStream(path, new SimpleAudioClip(original, 2)));
                    Assert.True(path.LoadRALNOFENStream(out IBGCStream loaded));

                    Assert.Equal(2, loaded.Channels);
                    Assert.Equal(44100f, loaded.SamplingRate);
                    float[] samples = ReadAll(loaded);
                    Assert.Equal(original.Length, samples.Length);
                    for (int i = 0; i < original.Length; i++)
                    {
                        // The tolerance is one 16-bit quantization step, 1/32768.
                        Assert.InRange(Math.Abs(original[i] - samples[i]), 0.0, 1.0 / 32768.0);
                    }
                }
                finally
                {
                    // File.Delete does not throw if the save never created the file.
                    File.Delete(path);
                }
            }
        }
    }
}
