using RALNOFEN.Audio;
using System;

namespace RALNOFEN.Mathematics
{
    /// <summary>
    /// A triad (major or minor) rooted on the step-th note of the progression, its notes sounding together.
    /// </summary>
    public class FeedbackChords : HarmonicBase
    {
        private const double ChordDuration = 0.3;

        public FeedbackChords(bool major, int step, NoteProgression progression, int octave, int harmonics)
            : base(harmonics)
        {
            double root = NoteFrequency(step, progression, octave);
            AddChord(ChordDuration, root, root * Math.Pow(2.0, (major ? 4.0 : 3.0) / 12.0), root * Math.Pow(2.0, 7.0 / 12.0));
        }

        /// <summary>
        /// A triad placed by a position on screen (both coordinates 0..1): across, the root climbs two octaves of the progression;
        /// the upper half of the screen adds an octave.
        /// </summary>
        public FeedbackChords(bool major, float x, float y, NoteProgression progression, int octave, int harmonics)
            : this(major,
                  (int)Math.Round(Math.Max(0f, Math.Min(1f, x)) * 2 * StepsPerOctave(progression)),
                  progression,
                  octave + (y >= 0.5f ? 1 : 0),
                  harmonics)
        {
        }
    }
}
