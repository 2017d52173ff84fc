using System;
using System.Linq;
using RALNOFEN.Audio;
using RALNOFEN.Audio.Audiometry;
using RALNOFEN.Mathematics;
using RALNOFEN.Parameters;
using UnityEngine;

namespace Stimuli.Pod {
    /// <summary>
    /// This class collects information about the configuration of a dual-channel (i.e. a single left and right)
    /// dual-frequency oscillator stimulus into a single description for use in generating oscillator presentations.
    ///
    /// Oscillator presentations can be constant, or pulsing between two levels, and the left and right channels
    /// can be distinct from each other (i.e. present different levels).
    /// </summary>
    public class OscillatorPresentation {
        /// <summary>
        /// Shared by both channels, and used as the calibration frequency when a level is given in
        /// dB HL.
        /// </summary>
        public readonly double Frequency;
        public readonly double DurationMS;
        /// <summary>
        /// Multiples of 10 in 200..10000 once Pulse has been called, otherwise -1.
        /// </summary>
        public readonly int PulsePresentTimeMS;
        public readonly int PulseMuteTimeMS;

        /// <summary>
        /// Null for a channel that was never set. PodAwareClipPlayer refuses a presentation where
        /// both are null.
        /// </summary>
        public readonly OscillatorStimulus LeftStimulus;
        public readonly OscillatorStimulus RightStimulus;

        private OscillatorPresentation(
            double frequency,
            double durationMS,
            int pulsePresentTimeMS,
            int pulseMuteTimeMS,
            OscillatorStimulus leftStimulus,
            OscillatorStimulus rightStimulus) {
            this.Frequency = frequency;
            this.DurationMS = durationMS;
            this.PulsePresentTimeMS = pulsePresentTimeMS;
            this.PulseMuteTimeMS = pulseMuteTimeMS;
            this.LeftStimulus = leftStimulus;
            this.RightStimulus = rightStimulus;
        }

        /// <summary>
        /// Builds a OscillatorPresentation instance.
        /// </summary>
        public class Builder {
            /// <summary>
            /// Each field below is set only by the Builder; Build copies them into the immutable
            /// presentation.
            /// </summary>
            double frequency;

            double durationMS;

            int pulsePresentTimeMS;
            int pulseMuteTimeMS;

            bool pulsing;
            OscillatorStimulus leftStimulus;
            OscillatorStimulus rightStimulus;

            public Builder(double frequency) {
                this.frequency = frequency;

                durationMS = 0;

                // -1 marks pulse timing as unset until Pulse is called.
                pulsePresentTimeMS = -1;
                pulseMuteTimeMS = -1;

                pulsing = false;
                leftStimulus = null;
                rightStimulus = null;
            }

            public OscillatorPresentation Build() {
                return new OscillatorPresentation(
                    frequency,
                    durationMS,
                    pulsePresentTimeMS,
                    pulseMuteTimeMS,
                    leftStimulus,
                    rightStimulus
                );
            }

            /// <summary>
            /// Sets the duration of the presentation. If this method is called, no pulsed presentation is allowed.
            /// </summary>
            /// <param name="durationMS">The duration of the stimulus in milliseconds.</param>
            /// <returns>The builder (to enable fluent presentation).</returns>
            public Builder DurationMS(double durationMS) {
                // This clears the pulsing flag but leaves earlier pulse times in place. Stimuli
                // already set keep whatever pulsing flag they captured.
                this.durationMS = durationMS;
                pulsing = false;
                return this;
            }

            private static int FixPulseTimeMS(int pulseTimeMS) {
                // Rounds to the nearest 10 ms and clamps to 200..10000 ms. Math.Round rounds half
                // to even, so 1245 becomes 124.5, then 124, then 1240, and 1235 becomes 1240 as
                // well. 50 becomes 5, which is clamped to 20, giving 200.
                return GeneralMath.Clamp((int)Math.Round(pulseTimeMS / 10.0), 20, 1000) * 10;
            }

            /// <summary>
            /// Sets the pulsing behavior of the stimulus. This must be set before setting left/right channels.
            /// </summary>
            /// <param name="pulsePresentTimeMS">The time for which a pulse is present.</param>
            /// <param name="pulseMuteTimeMS">The time for which silence (0 attenuation) is present between pulses.</param>
            /// <param name="pulseCount">The number of pulses for this stimulus.</param>
            /// <returns>The builder (to enable fluent presentation).</returns>
            public Builder Pulse(int pulsePresentTimeMS, int pulseMuteTimeMS, int pulseCount) {
                this.pulsePresentTimeMS = FixPulseTimeMS(pulsePresentTimeMS);
                this.pulseMuteTimeMS = FixPulseTimeMS(pulseMuteTimeMS);
                // The duration uses the rounded times, so Pulse(250, 250, 3) gives 500 * 3 = 1500
                // ms. A pulseCount of 0 leaves the duration at 0, and later level calls report
                // that as an error.
                this.durationMS = (double)(this.pulsePresentTimeMS + this.pulseMuteTimeMS) * pulseCount;
                pulsing = true;
                return this;
            }

            /// <summary>
            /// Sets the dB HL levels of left and right channels.
            /// </summary>
            /// <param name="channel">The channel for which to set the stimulus level.</param>
            /// <param name="levelHL">The level (in dB HL) at which to present the stimulus to the given channel.</param>
            /// <returns>The builder (to enable fluent presentation).</returns>
            public Builder LevelHL(
                AudioChannel channel,
                double levelHL
            ) {
                // This only logs and carries on. Order still matters, because the pulsing flag is
                // captured into each stimulus here. Calling Pulse afterwards leaves the stimuli
                // non-pulsing.
                if(durationMS == 0) {
                    Debug.LogError("Must call DurationMS or Pulse before setting the left/right channel levels.");
                }
                // With Both, each channel gets its own calibrated attenuation, so the two values
                // can differ for the same dB HL.
                if(channel == AudioChannel.Left || channel == AudioChannel.Both) {
                    leftStimulus = new OscillatorStimulus(
                        AudiometricCalibration.GetOscillatorAttenuation(levelHL, frequency, AudioChannel.Left),
                        pulsing
                    );
                }
                if(channel == AudioChannel.Right || channel == AudioChannel.Both) {
                    rightStimulus = new OscillatorStimulus(
                        AudiometricCalibration.GetOscillatorAttenuation(levelHL, frequency, AudioChannel.Right),
                        pulsing
                    );
                }
                return this;
            }

            /// <summary>
            /// Sets the (negative) attenuation values of left and right channels.
            /// </summary>
            /// <param name="channel">The channel for which to set the stimulus attenuation.</param>
            /// <param name="attenuation">The (negative) attenuation at which to present the stimulus to the given channel.</param>
            /// <returns>The builder (to enable fluent presentation).</returns>
            public Builder Attenuation(
                AudioChannel channel,
                double attenuation
            ) {
                if(durationMS == 0) {
                    Debug.LogError("Must call DurationMS or Pulse before setting the left/right channel levels.");
                }
                if(channel == AudioChannel.Left || channel == AudioChannel.Both) {
                    // The attenuation is used as given, with no calibration, and Both gives
                    // identical values on each side.
                    leftStimulus = new OscillatorStimulus(attenuation, pulsing);
                }
                if(channel == AudioChannel.Right || channel == AudioChannel.Both) {
                    rightStimulus = new OscillatorStimulus(attenuation, pulsing);
                }
                return this;
            }
        }

    }

    /// <summary>
    /// Convenience class containing information about a single channel's stimulus presentation (constant/pulsing and level/attenuation).
    /// </summary>
    public class OscillatorStimulus {
        public readonly double Attenuation;
        public readonly bool Pulsing;

        public OscillatorStimulus(double attenuation, bool pulsing) {
            Attenuation = attenuation;
            Pulsing = pulsing;
        }
    }
}
