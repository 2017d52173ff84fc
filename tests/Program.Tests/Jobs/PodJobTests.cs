using System;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using RALNOFEN.Audio;
using RALNOFEN.Audio.Audiometry;
using RALNOFEN.IO;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms.FixedCollection;
using RALNOFEN.Parameters.Algorithms.SimpleStaircase;
using Stimuli;
using Stimuli.Pod;
using Xunit;

namespace Program.Tests.Jobs
{
    // The pod's jobs, run in batteries with the pod stand-in (stubs/Pod) on PROGRAM_POD and a calibration profile made
    // as the pod calibration makes one.
    [Collection("ProgramEnvironment")]
    public class PodJobTests
    {
        [Fact]
        public void PodInitializationConnectsToThePodAndMovesOn()
        {
            using (var pod = new PodSession())
            {
                // The instructions stage follows so that there is a scene to move on to once the
                // pod connects.
                pod.Host.RunBattery("PodInit", Stage(new PodInitializationStageInfo()), Stage(new InstructionsStageInfo()));

                pod.Until(() => pod.Host.Shows("[Text] PodInitializationScene/messageText \"Pod initialization successful.\""));
                // Simulated time for the initialization scene to move on after its success
                // message.
                pod.Host.Do("wait 2.5");
                Assert.True(pod.Host.Shows("[Button] InstructionsScene/continueButton"));
                // The connection outlives the initialization scene; PodSession releases it again.
                Assert.True(PodManager.Initialized);
            }
        }

        [Fact]
        public void PodYesNoRunsTheStaircaseOnThePodAndLogsItsResult()
        {
            using (var pod = new PodSession())
            {
                PodYesNoStageInfo stage = Stage(new PodYesNoStageInfo());
                stage.Algorithm = TwoTrialStaircase();
                stage.TrialCountKey = "Trials";
                // Every second trial is a catch trial; it is answered no.
                stage.CatchTrialMinSpacing = stage.CatchTrialMaxSpacing = 1;
                stage.CatchTrialCountKey = "Catches";
                // Linked, so that the staircase sets the level the pod plays at.
                pod.Host.RunBattery("PodYesNo", Stage(new PodInitializationStageInfo()), Linked(stage));

                pod.Until(() => pod.Host.Shows("[Text] PodYesNoTaskScene/instructionsText \"Did you hear it?\""));
                // Neither an error nor the lapse question shows before one is made.
                Assert.DoesNotContain(pod.Host.Screen, line => line.Contains("error") || line.Contains("engagement"));
                // Answered yes at the first level, 40; the staircase then goes to 35 for its
                // second trial.
                pod.Host.Do("click yesButton");
                pod.Until(() => pod.Host.Shows("[Text] PodYesNoTaskScene/instructionsText \"Did you hear it?\""));
                pod.Host.Do("click noButton");
                pod.Until(() => pod.Host.Shows("[Text] PodYesNoTaskScene/instructionsText \"Did you hear it?\""));
                pod.Host.Do("click noButton");
                pod.Until(() => pod.Host.Shows("[Button] BatteryEditorScene/runButton"));

                string[] trials = pod.Host.Log("PodYesNoTask");
                // The trials sit at indexes 1 to 3 of the task's log.
                Assert.Contains("\"Response\":1", trials[1]);
                Assert.Contains("\"Value\":\"40\"", trials[1]);
                Assert.Contains("\"IsCatch\":true", trials[2]);
                Assert.Contains("\"Response\":0", trials[3]);
                Assert.Contains("\"Value\":\"35\"", trials[3]);
                // Trials also counts the catch trial: two staircase trials plus one catch makes 3.
                // Catches must equal the number of logged catch trials.
                Assert.Contains(pod.Host.Log("_Battery_"), line => line.Contains("\"Task\":\"Pod Yes/No Task\"")
                    && line.Contains("\"ScriptContext\":{\"Trials\":3,\"Catches\":" + trials.Count(trial => trial.Contains("\"IsCatch\":true")) + "}"));
                // The second tone, 35 dB HL, is 25 dB below the calibrated 60 dB HL at 40 dB attenuation.
                Assert.Contains("LA=650 ", pod.DeviceState());
            }
        }

        [Fact]
        public void PodOpenIntervalCountsHitsFalseAlarmsAndMisses()
        {
            using (var pod = new PodSession())
            {
                PodOpenIntervalStageInfo stage = Stage(new PodOpenIntervalStageInfo());
                stage.Algorithm = TwoTrialStaircase();
                stage.TrialCountKey = "Trials";
                stage.FalseAlarmCountKey = "FalseAlarms";
                pod.Host.RunBattery("PodOpen", Stage(new PodInitializationStageInfo()), Linked(stage));

                // A press while the tone plays, one before the next tone, and none at all for that tone.
                pod.Until(() => pod.TonePlaying);
                Assert.DoesNotContain(pod.Host.Screen, line => line.Contains("engagement") || line.Contains("error"));
                pod.Host.Do("click taskButton");
                pod.Until(() => !pod.TonePlaying);
                // The press 0.1 s after the tone stops is logged as a false alarm; the next tone
                // then gets no press and is logged as a miss.
                pod.Host.Do("wait 0.1", "click taskButton");
                pod.Until(() => pod.Host.Shows("[Button] BatteryEditorScene/runButton"));

                string[] trials = pod.Host.Log("PodOpenIntervalTask");
                Assert.Contains("\"Correct\":true,\"Responsed\":true", trials[1]);
                Assert.Contains("\"Correct\":false,\"Responsed\":true", trials[2]);
                Assert.Contains("\"Correct\":false,\"Responsed\":false", trials[3]);
                // Trials is 3 because the false alarm is a trial entry of its own.
                Assert.Contains(pod.Host.Log("_Battery_"), line => line.Contains("\"Task\":\"Pod Open Interval Task\"")
                    && line.Contains("\"Trials\":3") && line.Contains("\"FalseAlarms\":1"));
                // The same state as the yes/no test, which ends after the same two staircase
                // answers, yes then no.
                Assert.Contains("LA=650 ", pod.DeviceState());
            }
        }

        [Fact]
        public void PodCustomSelectionAveragesTheChosenButtons()
        {
            using (var pod = new PodSession())
            {
                PodCustomSelectionStageInfo stage = Stage(new PodCustomSelectionStageInfo());
                stage.Button1Text = "Left";
                stage.Button2Text = "Right";
                stage.AverageResponseKey = "Average";
                ((FixedCollectionAlgorithm)stage.Algorithm).ResponseCount = 2;
                pod.Host.RunBattery("PodSelect", Stage(new PodInitializationStageInfo()), stage);

                pod.Until(() => pod.TonePlaying);
                // The next answer once the inter-trial interval is over.
                pod.Host.Do("click Left", "wait 0.5", "click Right");
                pod.Until(() => pod.Host.Shows("[Button] BatteryEditorScene/runButton"));

                string[] trials = pod.Host.Log("PodCustomSelectionTask");
                Assert.Contains("\"Response\":1", trials[1]);
                Assert.Contains("\"Response\":2", trials[2]);
                Assert.Contains(pod.Host.Log("_Battery_"), line => line.Contains("\"Task\":\"Pod Custom Selection Task\"")
                    && line.Contains("\"Average\":1.5"));
                Assert.Contains("LA=600 ", pod.DeviceState());
            }
        }

        [Fact]
        public void AmbientNoiseMeasuresThePowerTheMicrophoneRecords()
        {
            // A second of white noise of RMS 0.1.
            var random = new Random(1);
            // Seed 1 makes the noise the same on every run. A uniform sample in [-a, a] has RMS
            // a/√3, so a = 0.1√3 gives RMS 0.1 and power 0.01.
            using (new MicrophoneSound(i => 0.1 * Math.Sqrt(3) * (2 * random.NextDouble() - 1)))
            using (var host = new HostSession())
            {
                host.RunBattery("Noise", Stage(new AmbientNoiseStageInfo()), Stage(new ScriptStageInfo()));
                // Four simulated seconds for the one-second recording to be measured and for the
                // script stage to log.
                host.Do("wait 4");

                // There must be exactly one script entry. Its context carries the measured power;
                // the expected value is 10·log10(0.01/22050) ≈ -63.4 dB, within 0.5 dB.
                string entry = host.Log("_Battery_").Single(line => line.Contains("\"Task\":\"Script\""));
                // Invariant culture, so the decimal point is read as logged whatever the machine's
                // locale.
                double power = double.Parse(Regex.Match(entry, "\"AmbientNoisePower\":([-0-9.eE]+)").Groups[1].Value,
                    CultureInfo.InvariantCulture);
                // The noise's power spread evenly up to 22.05 kHz: its density in dB (no microphone offset yet).
                Assert.Equal(10 * Math.Log10(0.01 / 22050), power, 0.5);
            }
        }

        [Fact]
        public void AmbientNoiseMeasuresABandThatReachesPastTheHighestRecordedFrequency()
        {
            var random = new Random(1);
            using (new MicrophoneSound(i => 0.1 * Math.Sqrt(3) * (2 * random.NextDouble() - 1)))
            using (var host = new HostSession())
            {
                // An octave around 16 kHz: its top, 22.6 kHz, lies above the recording's 22.05 kHz.
                var band = new NarrowMonitorBand();
                band.InitializeProperties();
                // Only the frequency changes; InitializeProperties has already set the band's
                // other fields.
                band.Frequency = 16000;
                var stage = Stage(new AmbientNoiseStageInfo());
                stage.MonitorBand = band;
                host.RunBattery("Noise", stage, Stage(new ScriptStageInfo()));
                host.Do("wait 4");

                string entry = host.Log("_Battery_").Single(line => line.Contains("\"Task\":\"Script\""));
                double power = double.Parse(Regex.Match(entry, "\"AmbientNoisePower\":([-0-9.eE]+)").Groups[1].Value,
                    CultureInfo.InvariantCulture);
                // The same density as the full band: the noise is white, and the part of the band
                // above 22.05 kHz holds no recorded power and must not lower it.
                Assert.Equal(10 * Math.Log10(0.01 / 22050), power, 0.5);
            }
        }

        // A staircase of two trials that steps on each answer.
        private static SimpleStaircaseAlgorithm TwoTrialStaircase()
        {
            var staircase = new SimpleStaircaseAlgorithm();
            staircase.InitializeProperties();
            staircase.TrialLimit = 2;
            staircase.CorrectToStepUp = 1;
            return staircase;
        }

        // The stage with its presentation level driven by its algorithm, as the controlled-stage editor links them.
        private static T Linked<T>(T stage) where T : PodStageInfo
        {
            stage.BuildPartialPropertyGroup();
            // The stage's single template takes its level from the algorithm's group path. Single
            // throws if the stage has no template or more than one.
            stage.GetTemplates().Single().Controller = ((IPropertyGroup)stage.GetAlgorithm()).GetGroupPath(true);
            return stage;
        }

        // A stage with the defaults the battery editor gives a new one.
        private static T Stage<T>(T stage) where T : BatteryStageInfo
        {
            // The defaults come first, then the property group is built from them.
            stage.InitializeProperties();
            stage.BuildPartialPropertyGroup();
            return stage;
        }

        // A host session with the pod stand-in on PROGRAM_POD and a pure-tone and oscillator calibration at 1 kHz.
        private sealed class PodSession : IDisposable
        {
            private readonly PodTests.PodStandIn standIn = new PodTests.PodStandIn();
            private readonly string previousPort = Environment.GetEnvironmentVariable(NativeMethods.PodPortVariable);

            public PodSession()
            {
                // A pod left connected by a test that failed would skip the battery's initialization.
                PodManager.Release();
                Environment.SetEnvironmentVariable(NativeMethods.PodPortVariable, standIn.PortName);
                Host = new HostSession();
                // Both ears are calibrated at 1 kHz to 60 dB HL, with 0.01 for the pure tone and
                // 40 dB of oscillator attenuation.
                AudiometricCalibration.InitiateCalibration(RETSPLManager.GetRETSPL("DD450"));
                foreach (AudioChannel channel in new[] { AudioChannel.Left, AudioChannel.Right })
                {
                    AudiometricCalibration.PushCalibrationValue(60.0, AudiometricCalibration.CalibrationSet.PureTone, 1000.0, channel, 0.01);
                    AudiometricCalibration.PushOscillatorCalibrationValue(60.0, 1000.0, channel, 40.0);
                }
                AudiometricCalibration.FinalizeCalibrationResults();
            }

            public HostSession Host { get; }

            /// <summary>
            /// Runs the frames until the condition holds: the pod answers over its serial port in real time, on its
            /// own thread, while the frames run on the simulated clock.
            /// </summary>
            public void Until(Func<bool> condition)
            {
                // Ten seconds of real time. On timeout the test fails and prints the whole screen.
                DateTime end = DateTime.UtcNow.AddSeconds(10);
                while (!condition())
                {
                    Assert.True(DateTime.UtcNow < end, string.Join("\n", Host.Screen));
                    Host.Do("wait 0.05");
                    // Real time for the pod's thread to answer between frames.
                    Thread.Sleep(10);
                }
            }

            /// <summary>Whether the task's pod tone sounds.</summary>
            public bool TonePlaying => global::Host.ProgramHost.Find("clipPlayer")?.GetComponent<PodAwareClipPlayer>().IsOscillatorPlaying == true;

            /// <summary>The pod's state dump, read over its serial port once the app has let it go.</summary>
            public string DeviceState()
            {
                // The app holds the serial port while it is connected, and must let go before the
                // port can be opened here.
                PodManager.Release();
                using (var port = new SerialPort(standIn.PortName, 9600) { ReadTimeout = 5000 })
                {
                    port.Open();
                    port.Write("HELP\r");
                    // Reads up to the prompt. If no prompt comes within 5 s, a TimeoutException is
                    // thrown.
                    return port.ReadTo(">");
                }
            }

            public void Dispose()
            {
                PodManager.Release();
                Host.Dispose();
                Environment.SetEnvironmentVariable(NativeMethods.PodPortVariable, previousPort);
                standIn.Dispose();
            }
        }
    }
}
