/*
 * Checks how stimulus parameter groups produce sound carriers and tones: a band's tone frequencies
 * and the amplitude slope of each noise colour, the dropdown the parameter view builds for that
 * colour, random tone draws within a band, and snapping a frequency to the nearest tone of an
 * exponential grid. Initialized builds each group, initializes its properties and hands it one
 * seeded random generator, so random draws repeat from run to run. Player is reset before and
 * after each test.
 */
using System;
using System.Linq;
using RALNOFEN.Audio;
using RALNOFEN.Parameters;
using Stimuli;
using Stimuli.MultiBurst;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests
{
    // The dropdown test draws widgets on the shared frame loop.
    [Collection("ProgramEnvironment")]
    public class StimulusChoiceTests : IDisposable
    {
        public StimulusChoiceTests()
        {
            Player.Reset();
        }

        public void Dispose()
        {
            Player.Reset();
        }

        /// <summary>
        /// Every randomizer request returns the same System.Random seeded with 11, so all of the
        /// group's random values come from one repeatable sequence.
        /// </summary>
        private static T Initialized<T>() where T : IPropertyGroup, new()
        {
            var group = new T();
            group.InitializeProperties();
            var randomizer = new System.Random(11);
            group.InitializeRandomizers(() => randomizer);
            return group;
        }

        // Carrier amplitudes

        [Fact]
        public void PinkAmplitudeFactor_LowersABandsTonesThreeDecibelsPerOctave()
        {
            // Center 1 kHz, two octaves wide, three exponentially spaced tones: 500 Hz, 1 kHz, 2 kHz
            var band = Initialized<BandCarrierDistribution>();
            band.Bandwidth = 2.0;
            band.CarrierCount = 3;
            band.AmplitudeDistribution = AmplitudeDistribution.Unitary;
            band.AmplitudeFactor = AmplitudeFactor.Pink;

            var tones = band.GetCarrierTones(true).ToList();

            // Frequencies are rounded to six decimals since exponential spacing may carry
            // floating-point error.
            Assert.Equal(new[] { 500.0, 1000.0, 2000.0 }, tones.Select(x => Math.Round(x.frequency, 6)));
            for (int i = 1; i < tones.Count; i++)
            {
                // Neighbouring tones are one octave apart, and pink noise lowers amplitude by √2
                // per octave: 20·log10(√2) = 10·log10(2) ≈ 3.0103 dB.
                double dropDecibels = 20.0 * Math.Log10(tones[i - 1].amplitude.Magnitude / tones[i].amplitude.Magnitude);
                Assert.Equal(3.0103, dropDecibels, 3);
            }
            // The centre tone keeps magnitude 1, so the slope pivots on 1 kHz: 500 Hz sits at √2
            // and 2 kHz at 1/√2.
            Assert.Equal(1.0, tones[1].amplitude.Magnitude, 9);
        }

        [Fact]
        public void AmplitudeFactorDropdown_OffersTheNoiseColoursAndStartsOnWhite()
        {
            var band = new BandCarrierDistribution();
            band.InitializeProperties();
            var widgetArea = new GameObject("Widget Area", typeof(RectTransform));
            // StageView, from the view tests, draws a widget for each of the group's displayed
            // properties into the widget area.
            new GameObject("View").AddComponent<StimulusViewTests.StageView>().VisualizeStage(band, widgetArea.transform);

            // Single throws unless exactly one dropdown has this name, so a duplicated widget
            // would also fail the test.
            Dropdown factor = widgetArea.GetComponentsInChildren<Dropdown>().Single(x => x.name == "Amplitude Factor");

            Assert.Equal(new[] { "Brown (-6 dB/octave)", "Pink (-3 dB/octave)", "White (flat)", "Blue (+3 dB/octave)", "Violet (+6 dB/octave)" },
                factor.options.Select(x => x.text));
            // AmplitudeFactor is never set here, so both the selected option and the group's value
            // show the default, White.
            Assert.Equal("White (flat)", factor.options[factor.value].text);
            Assert.Equal(AmplitudeFactor.White, band.AmplitudeFactor);
        }

        [Fact]
        public void NoiseCarrier_DrawsItsTonesAtRandomWithinTheBand()
        {
            var noise = Initialized<NoiseCarrierDistribution>();
            // One octave around 1 kHz spans 1000/√2 ≈ 707 Hz to 1000·√2 ≈ 1414 Hz, the bounds
            // checked below.
            noise.Bandwidth = 1.0;
            noise.CarrierCount = 200;

            var tones = ((ICarrierDistribution)noise).GetCarrierTones(true).ToList();

            Assert.Equal(200, tones.Count);
            Assert.All(tones, x => Assert.InRange(x.frequency, 1000.0 / Math.Sqrt(2.0), 1000.0 * Math.Sqrt(2.0)));
            // Every frequency must be distinct, while magnitudes may repeat a few times.
            Assert.True(tones.Select(x => x.frequency).Distinct().Count() == 200);
            Assert.True(tones.Select(x => x.amplitude.Magnitude).Distinct().Count() > 190);
        }

        // MultiBurst tone set

        [Fact]
        public void ToneComposition_SnapsAFrequencyToTheNearestToneOfItsExponentialGrid()
        {
            // 5 tones from 250 Hz to 4 kHz, one octave apart: 250, 500, 1000, 2000, 4000
            var composition = Initialized<ToneComposition>();
            composition.ToneCount = 5;
            composition.FrequencyLowerBound = 250.0;
            composition.FrequencyUpperBound = 4000.0;
            composition.ToneDistribution = ToneDistribution.Exponential;
            IToneComposition tones = composition;

            // Index 2 is the third tone: 250·2² = 1000 Hz.
            Assert.Equal(1000.0, tones.GetTone(2).frequency, 9);
            Assert.Equal(2, tones.GetClosestToneIndex(1100.0));
            // 1500 Hz lies midway between 1000 and 2000 on a linear scale but above their
            // geometric mean of about 1414 Hz, and index 3 is expected.
            Assert.Equal(3, tones.GetClosestToneIndex(1500.0));
            // Frequencies outside the grid go to its end tones: 100 Hz to index 0 and 20 kHz to
            // index 4.
            Assert.Equal(0, tones.GetClosestToneIndex(100.0));
            Assert.Equal(4, tones.GetClosestToneIndex(20000.0));
        }
    }
}
