using System;
using System.Collections.Generic;
using RALNOFEN.Audio.Filters;
using RALNOFEN.Audio.Windowing;

namespace RALNOFEN.Audio
{
    /// <summary>
    /// A short feedback sound: a sequence of chords, each note a harmonic complex (harmonics 1..n at 1/h amplitude),
    /// faded in and out and played at <see cref="FeedbackLevel"/> dB SPL.
    /// </summary>
    public abstract class HarmonicBase
    {
        /// <summary>Presentation level of feedback sounds (dB SPL).</summary>
        public const double FeedbackLevel = 65.0;

        private const double MiddleC = 261.6256;
        private const int RampSamples = 441;

        private static readonly int[] ScaleSteps = { 0, 2, 4, 5, 7, 9, 11 };
        private static readonly int[] ArpeggioSteps = { 0, 4, 7 };

        private readonly int harmonics;
        private readonly List<(double duration, double[] frequencies)> chords = new List<(double, double[])>();

        protected HarmonicBase(int harmonics)
        {
            this.harmonics = Math.Max(1, harmonics);
        }

        /// <summary>A new stream of the sound each time it is read, ready to play.</summary>
        public IBGCStream stream
        {
            get
            {
                StreamConcatenator sequence = new StreamConcatenator();
                foreach ((double duration, double[] frequencies) in chords)
                {
                    List<IBGCStream> components = new List<IBGCStream>();
                    foreach (double frequency in frequencies)
                    {
                        for (int h = 1; h <= harmonics && h * frequency < RALNOFENStream.DefaultSamplingRate / 2.0; h++)
                        {
                            components.Add(new SineWave(1.0 / h, h * frequency));
                        }
                    }

                    IBGCStream chord = new StreamAdder(components).Truncate((int)Math.Round(duration * RALNOFENStream.DefaultSamplingRate));
                    sequence.AddStream(chord.Window(Function.Hann, RampSamples));
                }

                return sequence.Normalize(FeedbackLevel);
            }
        }

        protected void AddChord(double duration, params double[] frequencies) => chords.Add((duration, frequencies));

        /// <summary>
        /// The frequency of a note counted in steps of the progression from middle C (chromatic: semitones, scale: the
        /// major scale, arpeggio: the major triad), raised by whole octaves.
        /// </summary>
        public static double NoteFrequency(int step, NoteProgression progression, int octave = 0) =>
            MiddleC * Math.Pow(2.0, (Semitones(step, progression) + 12.0 * octave) / 12.0);

        protected static int Semitones(int step, NoteProgression progression)
        {
            int[] pattern;
            switch (progression)
            {
                case NoteProgression.Chromatic:
                    return step;
                case NoteProgression.Scale:
                    pattern = ScaleSteps;
                    break;
                case NoteProgression.Arpeggio:
                    pattern = ArpeggioSteps;
                    break;
                default:
                    throw new ArgumentException($"Unexpected NoteProgression: {progression}", nameof(progression));
            }

            int octaves = (int)Math.Floor(step / (double)pattern.Length);
            return 12 * octaves + pattern[step - octaves * pattern.Length];
        }

        protected static int StepsPerOctave(NoteProgression progression)
        {
            switch (progression)
            {
                case NoteProgression.Scale: return ScaleSteps.Length;
                case NoteProgression.Arpeggio: return ArpeggioSteps.Length;
                default: return 12;
            }
        }
    }
}
