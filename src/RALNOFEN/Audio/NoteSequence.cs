namespace RALNOFEN.Audio
{
    /// <summary>
    /// A feedback sound put together note by note (the fanfares and two-tone feedback).
    /// </summary>
    internal sealed class NoteSequence : HarmonicBase
    {
        public NoteSequence(int harmonics)
            : base(harmonics)
        {
        }

        public void Add(double duration, params double[] frequencies) => AddChord(duration, frequencies);
    }
}
