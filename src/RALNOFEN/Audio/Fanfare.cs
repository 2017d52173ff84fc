namespace RALNOFEN.Audio
{
    /// <summary>
    /// Celebration sounds for finishing a level.
    /// </summary>
    public static class Fanfare
    {
        /// <summary>A rising major arpeggio ending on the octave.</summary>
        public static HarmonicBase LevelCompleteFanfare()
        {
            NoteSequence fanfare = new NoteSequence(3);
            for (int step = 0; step < 3; step++)
            {
                fanfare.Add(0.12, HarmonicBase.NoteFrequency(step, NoteProgression.Arpeggio));
            }

            fanfare.Add(0.4, HarmonicBase.NoteFrequency(3, NoteProgression.Arpeggio));
            return fanfare;
        }

        /// <summary>A longer rising arpeggio over two octaves that ends on a held major chord.</summary>
        public static HarmonicBase MaxScoreFanfare()
        {
            NoteSequence fanfare = new NoteSequence(3);
            for (int step = 0; step < 6; step++)
            {
                fanfare.Add(0.1, HarmonicBase.NoteFrequency(step, NoteProgression.Arpeggio));
            }

            fanfare.Add(0.6,
                HarmonicBase.NoteFrequency(6, NoteProgression.Arpeggio),
                HarmonicBase.NoteFrequency(7, NoteProgression.Arpeggio),
                HarmonicBase.NoteFrequency(8, NoteProgression.Arpeggio));
            return fanfare;
        }
    }
}
