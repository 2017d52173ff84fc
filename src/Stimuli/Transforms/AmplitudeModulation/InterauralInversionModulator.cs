/*
 * Turns a mono stream into a stereo one. The left ear gets the modulator's envelope as is. The
 * right ear gets an InversionEnvelope that matches the left until a chosen number of periods, then
 * runs half a period ahead, flipping the modulation phase. The two ears are built from separate
 * copies of the samples and summed by StreamAdder.
 */
using System;
using RALNOFEN.Audio;
using RALNOFEN.Audio.Filters;
using RALNOFEN.Parameters;

namespace Stimuli.Transforms.AmplitudeModulation
{
    [PropertyChoiceTitle("Interaural Inversion")]
    [PropertyChoiceInfo("Presents a mono signal to both ears with the same modulation, then inverts the right ear's modulation phase after the pre-inversion periods.")]
    public class InterauralInversionModulator : StimulusPropertyGroup, IModulatorFeature
    {
        [AppendSelection(typeof(FixedPreInversionPeriods))]
        public IPreInversionPeriods PreInversionPeriods { get; set; }

        IBGCStream IModulatorFeature.ApplyModulator(IBGCStream inputStream, IAmplitudeModulator modulator)
        {
            // Any input other than one channel is rejected, and the error reports this group's
            // path.
            if (inputStream.Channels != 1)
            {
                throw new RALNOFEN.Parameters.Exceptions.ParameterizedCompositionException(
                    $"Interaural inversion can only be applied to Mono streams.  Input stream has {inputStream.Channels} channels",
                    this.GetGroupPath(false));
            }

            // The left and right branches each need a stream of their own to read.
            float[] samples = RALNOFENStream.ReadAll(inputStream);
            IBGCStream left = new SimpleAudioClip(samples, 1, inputStream.SamplingRate);
            IBGCStream right = new SimpleAudioClip((float[])samples.Clone(), 1, inputStream.SamplingRate);

            // TimeToCycleCount gives seconds. For example, at 10 Hz, 2 periods and 44100 Hz, 0.2 s
            // becomes switch sample 8820, and one period of 0.1 s halves to a 2205-sample skip.
            int switchSample = (int)Math.Round(modulator.TimeToCycleCount(PreInversionPeriods.GetPeriodCount()) * inputStream.SamplingRate);
            int halfPeriod = (int)Math.Round(modulator.TimeToCycleCount(1) * inputStream.SamplingRate / 2.0);

            return new StreamAdder(new[]
            {
                left.ApplyEnvelope(modulator.GetEnvelope()).SelectiveUpChannel(AudioChannel.Left),
                right.ApplyEnvelope(new InversionEnvelope(modulator.GetEnvelope(), modulator.GetEnvelope(), switchSample, halfPeriod))
                    .SelectiveUpChannel(AudioChannel.Right)
            });
        }
    }
}
