using System.Collections.Generic;

namespace RALNOFEN.Audio.Filters
{
    /// <summary>
    /// Base of the filters with one input stream: by default the shape, constraints and reset of the input.
    /// </summary>
    public abstract class SimpleFilter : RALNOFENStream
    {
        protected readonly IBGCStream stream;

        protected SimpleFilter(IBGCStream stream)
        {
            this.stream = stream ?? throw new System.ArgumentNullException(nameof(stream));
        }

        public override int Channels => stream.Channels;

        public override int ChannelSamples => stream.ChannelSamples;

        public override float SamplingRate => stream.SamplingRate;

        public override void Reset() => stream.Reset();

        public override IEnumerable<PresentationConstraints> GetPresentationConstraints() => stream.GetPresentationConstraints();

        public override void Dispose() => stream.Dispose();

        /// <summary>The input's RMS, for filters that keep it (<see cref="TransformRMSBehavior.BlockToRMS"/>).</summary>
        protected double[] InputRMS()
        {
            double[] rms = new double[stream.Channels];
            int c = 0;
            foreach (double value in stream.GetChannelRMS())
            {
                if (c < rms.Length)
                {
                    rms[c++] = value;
                }
            }

            return rms;
        }
    }
}
