/*
 * Delays one ear of a finite mono or stereo stream by a time shift in seconds without changing its
 * length. The lagging channel is zero-padded to a power of two and transformed to the frequency
 * domain. Each bin's phase is rotated in proportion to its frequency, and the result is
 * transformed back. The leading channel is copied unchanged, and the output is a two-channel clip
 * as long as the input.
 */
using System;
using System.Numerics;
using RALNOFEN.Audio;
using RALNOFEN.Parameters;

namespace Stimuli.Transforms.ITDInjector
{
    [PropertyChoiceTitle("Whole-Stimulus Spectrum")]
    [PropertyChoiceInfo("Transforms the whole stimulus, delays the lagging ear's phase at every frequency, and transforms it back, so that both ears keep the stimulus's onset and length.")]
    public class SpectralPhaseReencoder : StimulusPropertyGroup, IPhaseReencoderStrategy
    {
        IBGCStream IPhaseReencoderStrategy.ApplyITD(IBGCStream stream, double timeShift, AudioChannel leadingChannel)
        {
            if (stream.ChannelSamples == RALNOFENStream.Infinite)
            {
                throw new ArgumentException("An ITD can only be reencoded into a stream of finite length.", nameof(stream));
            }
            if (stream.Channels > 2)
            {
                throw new ArgumentException($"An ITD can only be reencoded into mono or stereo streams, not {stream.Channels} channels.", nameof(stream));
            }

            float[] samples = RALNOFENStream.ReadAll(stream);
            int length = stream.ChannelSamples;
            int channels = stream.Channels;
            // The lag goes to channel 1 (right) for Left and Both, and to channel 0 only when
            // Right leads.
            int lagChannel = leadingChannel == AudioChannel.Right ? 0 : 1;

            // Smallest power of two not below length: for example, 1000 samples give 1024, and the
            // slots past length stay zero.
            int size = 1;
            while (size < length)
            {
                size <<= 1;
            }

            Complex[] spectrum = new Complex[size];
            for (int i = 0; i < length; i++)
            {
                // A mono stream supplies its only channel, while a stereo stream supplies the
                // lagging ear's interleaved sample.
                spectrum[i] = samples[i * channels + (channels == 2 ? lagChannel : 0)];
            }

            // Both means no ITD, so the lagging samples pass through untouched; a one-bin buffer
            // is skipped as well.
            if (leadingChannel != AudioChannel.Both && size > 1)
            {
                FrequencyDomain.Transform(spectrum);
                // k starts at 1 because the DC bin has zero frequency and its rotation would be
                // zero.
                for (int k = 1; k < size; k++)
                {
                    // Bins above Nyquist hold negative frequencies; the real part of the inverse is kept.
                    int bin = k <= size / 2 ? k : k - size;
                    // For example, at 48000 Hz with size 1024, bin 64 is 3000 Hz, and bin 960 maps
                    // to −64, which is −3000 Hz.
                    double frequency = bin * stream.SamplingRate / size;
                    // Multiplying by e^(−i·2π·f·t) delays that component by t seconds; at 3000 Hz
                    // and 500 µs the phase drops by 2π·3000·0.0005 = 3π.
                    spectrum[k] *= Complex.FromPolarCoordinates(1.0, -2.0 * Math.PI * frequency * timeShift);
                }
                FrequencyDomain.Transform(spectrum, true);
            }

            float[] output = new float[length * 2];
            for (int i = 0; i < length; i++)
            {
                // The leading ear comes straight from the input, or from the only channel when the
                // stream is mono.
                output[2 * i + (1 - lagChannel)] = samples[i * channels + (channels == 2 ? 1 - lagChannel : 0)];
                // Only the first length samples of the padded result are kept, so the output
                // matches the input's length.
                output[2 * i + lagChannel] = (float)spectrum[i].Real;
            }
            return new SimpleAudioClip(output, 2, stream.SamplingRate);
        }
    }
}
