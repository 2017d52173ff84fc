namespace RALNOFEN.Audio
{
    /// <summary>
    /// One note: the step-th note of the progression from middle C (raised by octave octaves) with its first harmonics.
    /// Counting feedback plays successive steps so that the pitch climbs with each hit.
    /// </summary>
    public class HarmonicComplex : HarmonicBase
    {
        public HarmonicComplex(int step, NoteProgression progression = NoteProgression.Scale, int octave = 0, int harmonics = 3, double duration = 0.2)
            : base(harmonics)
        {
            AddChord(duration, NoteFrequency(step, progression, octave));
        }
    }
}
