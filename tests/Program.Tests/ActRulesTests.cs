using System;
using System.IO;
using ACT.TrailMaking;
using NVorbis;
using RALNOFEN.Audio;
using Xunit;

namespace Program.Tests
{
    public class ActRulesTests
    {
        [Fact]
        public void OggRecordingReadsBackAsRecorded()
        {
            const int rate = 16000;
            var samples = new float[rate / 2 + 77];
            for (int i = 0; i < samples.Length; i++)
            {
                samples[i] = (float)(0.4 * Math.Sin(2 * Math.PI * 440 * i / rate) + 0.1 * Math.Sin(2 * Math.PI * 3000 * i / rate));
            }

            var file = new MemoryStream();
            using (var compressor = new OggCompressor(file, 1, rate, 0.5f))
            {
                // In chunks, as the microphone hands them over.
                for (int start = 0; start < samples.Length; start += 1000)
                {
                    compressor.CompressSamples(samples.AsSpan(start, Math.Min(1000, samples.Length - start)).ToArray());
                }
            }

            file.Position = 0;
            using (var reader = new VorbisReader(file, false))
            {
                Assert.Equal(1, reader.Channels);
                Assert.Equal(rate, reader.SampleRate);
                var decoded = new float[samples.Length + 1000];
                int count = 0, read;
                while ((read = reader.ReadSamples(decoded, count, decoded.Length - count)) > 0)
                {
                    count += read;
                }
                Assert.Equal(samples.Length, count);
                double error = 0, power = 0;
                for (int i = 0; i < count; i++)
                {
                    error += (decoded[i] - samples[i]) * (decoded[i] - samples[i]);
                    power += samples[i] * samples[i];
                }
                Assert.True(error < power / 1000);
            }
        }
    }
}
