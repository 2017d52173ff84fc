namespace RALNOFEN.Audio.Envelopes
{
    /// <summary>
    /// A stream of gains, one a sample, that <see cref="StreamOperations.ApplyEnvelope"/> multiplies into a stream.
    /// </summary>
    public interface IBGCEnvelopeStream
    {
        /// <summary>Length in samples, or <see cref="RALNOFENStream.Infinite"/>.</summary>
        int Samples { get; }

        float SamplingRate { get; }

        /// <summary>Reads up to count gains into data at offset; returns how many were read (0 at the end).</summary>
        int Read(float[] data, int offset, int count);

        void Reset();
    }
}
