/*
 * Checks Trail Making, Word List and Ogg recording rules by building each object directly and
 * asserting on what it returns. The Trail Making tests cover when the stop behaviours end a run,
 * that two grids share circle labels, and that a restarted fade carries on from its current
 * colour. The Word List test counts which recognition words are fixed, and the Ogg test compresses
 * a two-tone signal in chunks and decodes it back.
 */
using System;
using System.IO;
using System.Linq;
using ACT.TrailMaking;
using ACT.WordList;
using NVorbis;
using RALNOFEN.Audio;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests
{
    public class ActRulesTests
    {
        [Fact]
        public void TrailMakingStopsAtTheErrorLimit()
        {
            // Limits of three errors and 60 seconds, with SoftStop set so that the out flag can be
            // checked when the error limit is hit.
            var behavior = new TrailMakingErrorBehaviorStop { MaximumErrors = 3, MaximumSeconds = 60, SoftStop = true };

            // Two errors are under the limit of three, so the run goes on and ErrorVariable stays
            // false.
            Assert.Equal(TrailMakingStopType.Continue, behavior.ShouldStop(10, 2, out _));
            Assert.False(behavior.ErrorVariable);
            // At exactly three errors the run stops, so reaching the limit is enough. The out flag
            // carries SoftStop, and ErrorVariable turns true.
            Assert.Equal(TrailMakingStopType.TooManyErrors, behavior.ShouldStop(10, 3, out bool softStop));
            Assert.True(softStop);
            Assert.True(behavior.ErrorVariable);
        }

        [Fact]
        public void TrailMakingStopsWhenTimeIsUp()
        {
            var behavior = new TrailMakingErrorBehaviorStop { MaximumErrors = 3, MaximumSeconds = 60 };

            // 59.9 s is still under the limit and 60 s itself stops, so the time limit counts at
            // equality too. SoftStop was left unset here, so the out flag is false.
            Assert.Equal(TrailMakingStopType.Continue, behavior.ShouldStop(59.9, 0, out _));
            Assert.Equal(TrailMakingStopType.TimesUp, behavior.ShouldStop(60, 0, out bool softStop));
            Assert.False(softStop);
        }

        [Fact]
        public void TrailMakingIgnoringErrorsNeverStops()
        {
            // Even a million seconds and a thousand errors give Continue.
            Assert.Equal(TrailMakingStopType.Continue, new TrailMakingErrorBehaviorIgnore().ShouldStop(1e6, 1000, out _));
        }

        [Fact]
        public void TrailMakingPartBv2RunsThroughTheCirclesOfPartBToThirteen()
        {
            // Only the labels are compared, in order.
            string[] circles = CircleGrid.GetCircleGridByLabel("Part B v2").Circles.Select(c => c.label).ToArray();

            Assert.Equal(CircleGrid.GetCircleGridByLabel("Part B").Circles.Select(c => c.label), circles);
            Assert.Equal(25, circles.Length);
        }

        [Fact]
        public void TrailMakingFadeMadeFasterGoesOnFromTheColourThatItHasReached()
        {
            // A fade from white (red 1) to black (red 0) over 1000, restarted with 100 after 300
            // ms of real time.
            var fade = new FadingImage(new GameObject("Circle").AddComponent<Image>(), Color.white, Color.black, 1000);
            System.Threading.Thread.Sleep(300);
            fade.StartNewFade(100);

            // A restart from white would leave red near 1. The range 0.1 to 0.8 holds only if the
            // fade carries on from the colour already reached, with room for timing jitter.
            Assert.InRange(fade.CurrentColor.r, 0.1f, 0.8f);
        }

        [Fact]
        public void WordListRecognitionCountsOnlyTheShownWordsAsSeen()
        {
            // The standard recognition order asks 20 words.
            var asked = WordListPicker.GetRecognitionWordList(RecognitionWordOrderType.Standard).ToList();
            var shown = WordListPicker.GetWordList(WordOrderType.Trial1).ToList();

            Assert.Equal(20, asked.Count);
            Assert.All(shown, word => Assert.True(WordListPicker.IsFixedWord(word)));
            // Spaces around the word must not stop it counting as fixed.
            Assert.True(WordListPicker.IsFixedWord(" butter "));
            // Exactly half of the 20 asked words are fixed, and every word shown in the first
            // trial is fixed.
            Assert.Equal(10, asked.Count(WordListPicker.IsFixedWord));
            Assert.False(WordListPicker.IsFixedWord("Church"));
        }

        [Fact]
        public void OggRecordingReadsBackAsRecorded()
        {
            const int rate = 16000;
            // Half a second at 16 kHz plus 77 samples gives 8077 samples: eight full chunks of
            // 1000 and a last one of 77.
            var samples = new float[rate / 2 + 77];
            for (int i = 0; i < samples.Length; i++)
            {
                // A 440 Hz and a 3000 Hz sine mixed, with a peak of at most 0.5.
                samples[i] = (float)(0.4 * Math.Sin(2 * Math.PI * 440 * i / rate) + 0.1 * Math.Sin(2 * Math.PI * 3000 * i / rate));
            }

            var file = new MemoryStream();
            // The file is read back only after the using block has disposed the compressor.
            using (var compressor = new OggCompressor(file, 1, rate, 0.5f))
            {
                // In chunks, as the microphone hands them over.
                for (int start = 0; start < samples.Length; start += 1000)
                {
                    // Math.Min cuts the last chunk down to the 77 samples left.
                    compressor.CompressSamples(samples.AsSpan(start, Math.Min(1000, samples.Length - start)).ToArray());
                }
            }

            // Rewinds so that the reader starts at the first byte.
            file.Position = 0;
            using (var reader = new VorbisReader(file, false))
            {
                Assert.Equal(1, reader.Channels);
                Assert.Equal(rate, reader.SampleRate);
                // 1000 spare slots, so any samples decoded beyond the input would be read and
                // caught by the length check.
                var decoded = new float[samples.Length + 1000];
                int count = 0, read;
                // The loop keeps appending until ReadSamples returns 0.
                while ((read = reader.ReadSamples(decoded, count, decoded.Length - count)) > 0)
                {
                    count += read;
                }
                // The decoded length must equal the input exactly: 8077 samples, with none padded
                // or dropped.
                Assert.Equal(samples.Length, count);
                double error = 0, power = 0;
                for (int i = 0; i < count; i++)
                {
                    error += (decoded[i] - samples[i]) * (decoded[i] - samples[i]);
                    power += samples[i] * samples[i];
                }
                // The summed squared error must stay under a thousandth of the signal power, which
                // is a signal-to-error ratio above 30 dB.
                Assert.True(error < power / 1000);
            }
        }
    }
}
