/*
 * Checks the audio side through its public calls: a transform collection made of a delay and an
 * amplitude modulation, a time-shift delay of a fraction of a sample, headphone and audiometric
 * calibration kept in the folder named by PROGRAM_DATA, and clip playback advanced with
 * Player.Run. Ones builds a mono clip of all ones, so that any shape in the output comes from the
 * transforms, and SampleDelay builds a delay of a whole number of samples. The calibration tests
 * point PROGRAM_DATA at fresh temporary folders. Each one puts the old value back in a finally
 * block, because the variable is process-wide state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RALNOFEN.Audio;
using RALNOFEN.Audio.Audiometry;
using Stimuli.Transforms;
using Stimuli.Transforms.AmplitudeModulation;
using Stimuli.Transforms.Delay;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Program.Tests
{
    // Levels, playback and transforms. The calibration tests set PROGRAM_DATA, hence the shared collection.
    [Collection("ProgramEnvironment")]
    public class AudioLevelTests
    {
        /// <summary>
        /// The sample counts below take this rate as 44100 Hz, for example 4410 samples for 0.1 s.
        /// </summary>
        private const float Rate = RALNOFENStream.DefaultSamplingRate;

        private static IBGCStream Ones(int samples) => new SimpleAudioClip(Enumerable.Repeat(1f, samples).ToArray(), 1, Rate);

        /// <summary>
        /// Delays by a fixed whole number of samples through SampleShiftDelayStrategy.
        /// </summary>
        private static DelayTransform SampleDelay(int samples) => new DelayTransform
        {
            IDelayStrategy = new SampleShiftDelayStrategy { SampleShift = new Stimuli.Transforms.Delay.FixedSampleShift { Value = samples } }
        };

        /// <summary>
        /// Creates the folder if needed and points PROGRAM_DATA at it. The variable is set for the
        /// whole process, so the callers restore it.
        /// </summary>
        private static string UseDataFolder(string folder)
        {
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("PROGRAM_DATA", folder);
            return folder;
        }

        // Transforms

        [Fact]
        public void TransformCollectionAppliesItsTransformsInOrder()
        {
            // A 100-sample delay, then a 10 Hz negative-cosine modulation starting from the delayed onset's time 0.
            var collection = new TransformCollection
            {
                Transforms = new List<TransformBase>
                {
                    SampleDelay(100),
                    new AmplitudeModulationTransform
                    {
                        AmplitudeModulator = new NegativeCosineModulator { ModulationRate = new FixedModulationRate { Value = 10.0 }, Depth = 1.0 },
                        ModulatorFeature = new StandardModulator()
                    }
                }
            };

            // The second argument marks a target interval. The next test passes false.
            float[] output = RALNOFENStream.ReadAll(collection.ApplyTransforms(Ones(4410), true));

            // The delay adds its 100 samples to the 4410 of the clip.
            Assert.Equal(4510, output.Length);
            Assert.All(output.Take(100), x => Assert.Equal(0f, x));
            // The envelope runs from the stream's first sample: at sample 2205 (half a period) it peaks.
            Assert.Equal(1f, output[2205], 3);
            // At 1102, just under a quarter period, the envelope is halfway. This fits an envelope
            // that rises from 0 at the first output sample to 1 at half a period.
            Assert.Equal(0.5f, output[1102], 2);
        }

        [Fact]
        public void TargetOnlyTransformIsSkippedInNonTargetIntervals()
        {
            // Applied in target intervals only.
            TransformBase delay = SampleDelay(50);
            delay.TargetIntervalOnly = true;
            var collection = new TransformCollection { Transforms = new List<TransformBase> { delay } };

            // With the target flag the 50-sample delay lengthens 100 samples to 150. Without it
            // the clip keeps its 100 samples.
            Assert.Equal(150, collection.ApplyTransforms(Ones(100), true).ChannelSamples);
            Assert.Equal(100, collection.ApplyTransforms(Ones(100), false).ChannelSamples);
        }

        [Fact]
        public void TimeShiftDelaysByAFractionOfASampleShorterThanItsKernel()
        {
            // A 1 kHz tone delayed by 0.1 ms (4.41 samples): in its middle, the tone 4.41 samples later.
            var delay = new DelayTransform
            {
                IDelayStrategy = new TimeShiftDelayStrategy { TimeDelay = new FixedTimeDelay { Value = 0.1 } }
            };
            // 4.41 samples is less than TimeShiftDelayStrategy's kernel radius of 16. The padding
            // there is 4 − 16 = −12, so this covers the rotate-and-truncate branch.
            var collection = new TransformCollection { Transforms = new List<TransformBase> { delay } };

            float[] output = RALNOFENStream.ReadAll(collection.ApplyTransforms(new SineWave(1.0, 1000.0).Truncate(4410), true));

            // Samples 2000 to 2099 lie well inside the 4410, away from the ends of the kernel's
            // reach. Each must match the shifted tone to within 0.01.
            for (int i = 2000; i < 2100; i++)
            {
                Assert.Equal(Math.Cos(2.0 * Math.PI * 1000.0 * (i - 4.41) / Rate), output[i], 0.01);
            }
        }

        // Levels

        [Fact]
        public void HeadphoneCalibrationSetsAmplitudeAndIsKeptInTheDataFolder()
        {
            // Kept so that the finally block can restore the process-wide variable.
            string previous = Environment.GetEnvironmentVariable("PROGRAM_DATA");
            // A unique temporary root. Subfolder a gets the calibration and b stays empty.
            string root = Path.Combine(Path.GetTempPath(), "levels-" + Guid.NewGuid().ToString("N"));
            try
            {
                string calibrated = UseDataFolder(Path.Combine(root, "a"));
                // Calibrates in folder a with 85 for the left channel and 95 for the right.
                Calibration.FinishCalibration(85.0, 95.0);

                UseDataFolder(Path.Combine(root, "b"));
                // A folder without a calibration gives the default level on both channels.
                Assert.Equal((Calibration.DefaultLevel, Calibration.DefaultLevel), Calibration.InitiateCalibration());

                // Back in the calibrated folder, the levels are read again from its file.
                UseDataFolder(calibrated);
                (double left, double right) = Calibration.GetLevelFactors(75.0);
                // The factors fit 0.03125 × 10^((75 − 85)/20) on the left and 0.03125 × 10^((75 −
                // 95)/20) on the right: 10 and 20 dB below the levels given to FinishCalibration.
                Assert.Equal(0.03125 * Math.Pow(10.0, -10.0 / 20.0), left, 9);
                Assert.Equal(0.03125 * Math.Pow(10.0, -20.0 / 20.0), right, 9);
                // The calibration must sit at System/Calibration.json inside the data folder, and
                // it must not be flagged for recalibration.
                Assert.True(File.Exists(Path.Combine(calibrated, "System", "Calibration.json")));
                Assert.False(Calibration.RecalibrationNeeded);
            }
            finally
            {
                Environment.SetEnvironmentVariable("PROGRAM_DATA", previous);
                // Deletes both data folders only after the variable has been restored.
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void AudiometricCalibrationTurnsHearingLevelIntoAmplitude()
        {
            string previous = Environment.GetEnvironmentVariable("PROGRAM_DATA");
            string root = UseDataFolder(Path.Combine(Path.GetTempPath(), "levels-" + Guid.NewGuid().ToString("N")));
            try
            {
                // Starts a profile from the RETSPL table named "DD450".
                AudiometricCalibration.InitiateCalibration(RETSPLManager.GetRETSPL("DD450"));
                // At 1000 Hz, level 60 is recorded with RMS 0.01 on the left and 0.02 on the
                // right.
                AudiometricCalibration.PushCalibrationValue(60.0, AudiometricCalibration.CalibrationSet.PureTone, 1000.0, AudioChannel.Left, 0.01);
                AudiometricCalibration.PushCalibrationValue(60.0, AudiometricCalibration.CalibrationSet.PureTone, 1000.0, AudioChannel.Right, 0.02);
                AudiometricCalibration.FinalizeCalibrationResults();

                Assert.True(AudiometricCalibration.HasCalibrationProfile());
                // A hearing level of 70 at 1000 Hz is expected to read as 75.5 SPL.
                Assert.Equal(75.5, AudiometricCalibration.GetLevelSPL(AudiometricCalibration.Source.PureTone, 1000.0, 70.0), 9);

                // 10 dB above the calibrated point: each ear's RMS rises by a factor of 10^(10/20).
                IBGCStream tone = new SineWave(1.0, 1000.0).Truncate(44100).SelectiveUpChannel(AudioChannel.Both)
                    .AudiometricRegulate(70.0, AudiometricCalibration.CalibrationSet.PureTone, 1000.0);
                // Index 0 is the left channel and 1 the right. The expected values are 0.01 ×
                // 10^0.5 ≈ 0.0316 and 0.02 × 10^0.5 ≈ 0.0632.
                double[] rms = RALNOFENStream.MeasureChannelRMS(tone);
                Assert.Equal(0.01 * Math.Pow(10.0, 0.5), rms[0], 4);
                Assert.Equal(0.02 * Math.Pow(10.0, 0.5), rms[1], 4);
            }
            finally
            {
                Environment.SetEnvironmentVariable("PROGRAM_DATA", previous);
                Directory.Delete(root, true);
            }
        }

        // Playback

        [Fact]
        public void PlaybackEndsAfterTheStreamsDuration()
        {
            // Starts from a reset player, and resets again at the end so that later tests start
            // clean.
            Player.Reset();
            RALNOFENClipPlayer player = new GameObject("Player").AddComponent<RALNOFENClipPlayer>();
            int ended = 0;
            player.playbackEndedNotifier += () => ended++;

            // 22050 samples are half a second at 44100 Hz.
            player.PlayStream(Ones(22050));
            // At 0.45 s the clip still plays and the end event has not fired.
            Player.Run(0.45f);
            Assert.True(player.IsPlaying);
            Assert.Equal(0, ended);

            // At 0.55 s the clip is past its end, so playing stops and the event has fired exactly
            // once.
            Player.Run(0.1f);
            Assert.False(player.IsPlaying);
            Assert.Equal(1, ended);
            Player.Reset();
        }
    }
}
