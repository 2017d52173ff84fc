namespace RALNOFEN.Audio
{
    /// <summary>
    /// Right/wrong feedback of two notes: rising a fifth for a success, falling a tritone for a failure.
    /// </summary>
    public static class TwoTone
    {
        private const double NoteDuration = 0.15;

        public static HarmonicBase TwoToneSuccess()
        {
            NoteSequence tones = new NoteSequence(3);
            tones.Add(NoteDuration, HarmonicBase.NoteFrequency(0, NoteProgression.Chromatic, 1));
            tones.Add(NoteDuration, HarmonicBase.NoteFrequency(7, NoteProgression.Chromatic, 1));
            return tones;
        }

        public static HarmonicBase TwoToneFailure()
        {
            NoteSequence tones = new NoteSequence(3);
            tones.Add(NoteDuration, HarmonicBase.NoteFrequency(6, NoteProgression.Chromatic, -1));
            tones.Add(NoteDuration, HarmonicBase.NoteFrequency(0, NoteProgression.Chromatic, -1));
            return tones;
        }
    }
}
