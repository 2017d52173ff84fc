using System;
using RALNOFEN.Audio;
using RALNOFEN.Audio.Filters;
using RALNOFEN.Parameters;

namespace Stimuli.Transforms.Delay
{
    [PropertyChoiceTitle("Time Shift")]
    [PropertyChoiceInfo("Delays the stimulus by a time in milliseconds, to a fraction of a sample.")]
    public class TimeShiftDelayStrategy : StimulusPropertyGroup, IDelayStrategy
    {
        // Half-width of the windowed-sinc kernel that makes the fractional part of the delay.
        private const int KernelRadius = 16;

        [AppendSelection(typeof(FixedTimeDelay))]
        public ITimeDelay TimeDelay { get; set; }

        IBGCStream IDelayStrategy.ApplyDelay(IBGCStream stream)
        {
            double delaySamples = TimeDelay.GetDelay() * 0.001 * stream.SamplingRate;
            int wholeSamples = (int)Math.Floor(delaySamples);
            double fraction = delaySamples - wholeSamples;
            if (fraction < 1e-9)
            {
                return stream.Center(wholeSamples, 0);
            }

            // The kernel delays by KernelRadius + fraction; the padding makes up the rest of the whole samples. A shorter
            // delay keeps the whole kernel and cuts the samples that it delays too far from the front.
            int padding = wholeSamples - KernelRadius;
            IBGCStream padded = padding > 0 ? stream.Center(padding, 0) : stream;
            IBGCStream delayed = padded.Convolve(FractionalDelay.Kernel(KernelRadius + fraction, KernelRadius));
            return padding < 0 ? new CyclicalRotationFilter(delayed, -padding).Truncate(delayed.ChannelSamples + padding) : delayed;
        }
    }
}
