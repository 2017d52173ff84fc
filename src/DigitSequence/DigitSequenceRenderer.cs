/*
 * Builds the audio stream for one trial: a random run of spoken digits with silent gaps between
 * them. It also keeps that run so a response can be checked later. BuildBuffer reads the digit
 * count and inter-digit interval from the stimulus, draws digits from a bag of 1–6, 8 and 9, and
 * joins the clip for each digit from DigitSequenceLibrary. GetSequence, GetSequenceLength and
 * VerifyTarget read what the latest BuildBuffer call left behind, so they only make sense after a
 * build.
 */
using AVDAT;
using RALNOFEN.Audio;
using RALNOFEN.Audio.Filters;
using RALNOFEN.Audio.Synthesis;
using RALNOFEN.DataStructures.Generic;
using RALNOFEN.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Stimuli.DigitSequence
{
    public class DigitSequenceRenderer : SoundBase
    {
        private DigitSequenceStimulus Stimulus => stimBase as DigitSequenceStimulus;
        /// <summary>
        /// Cleared and refilled by every BuildBuffer call, so it always holds the most recently
        /// built sequence.
        /// </summary>
        private readonly List<int> sequence = new List<int>();
        private readonly DepletableBag<int> randomBag;
        /// <summary>
        /// Passed to DigitSequenceLibrary for each clip; that library logs an error and falls back
        /// to English for any value other than English or Spanish.
        /// </summary>
        public AVDATLanguage digitLanguage = AVDATLanguage.MAX;
        /// <summary>
        /// Stays -1 until the first BuildBuffer call sets it to the drawn digit count.
        /// </summary>
        private int sequenceLength = -1;

        public DigitSequenceRenderer(DigitSequenceStimulus stimulus) : base(stimulus)
        {
            DepletableBag<int> set = new DepletableBag<int>(Randomizer);
            set.Add(1);
            set.Add(2);
            set.Add(3);
            set.Add(4);
            set.Add(5);
            set.Add(6);
            set.Add(8);
            set.Add(9);
            randomBag = set;
            // With AutoRefill on, PopNext can be called more times than the bag holds, so a count
            // above eight still yields digits.
            randomBag.AutoRefill = true;
        }

        public IEnumerable<int> GetSequence()
        {
            return sequence;
        }

        public int GetSequenceLength()
        {
            return sequenceLength;
        }

        public bool VerifyTarget(IEnumerable<int> sequence)
        {
            // Compares element by element in order, so the same digits in a different order do not
            // match.
            return this.sequence.SequenceEqual(sequence);
        }

        protected override IBGCStream BuildBuffer(bool target, int index)
        {
            sequence.Clear();
            randomBag.Reset();
            int digitCount = Stimulus.DigitCount.GetDigitCount();
            sequenceLength = digitCount;
            // Popping without resetting takes digits without repeats until the bag's eight values
            // are used up. Beyond that the refill makes digits repeat.
            if (Stimulus.MinimizeDuplication)
            {
                for (int i = 0; i < digitCount; i++)
                {
                    sequence.Add(randomBag.PopNext());
                }
                // The shuffle runs only when the digit count exceeds the bag's Count after the
                // draws.
                if (digitCount > randomBag.Count)
                {
                    sequence.Shuffle(Randomizer);
                }
            }
            else
            {
                for (int i = 0; i < digitCount; i++)
                {
                    sequence.Add(randomBag.PopNext());
                    // Resetting after every pop makes each draw come from the full set, so repeats
                    // such as 3, 3 are possible.
                    randomBag.Reset();
                }
            }

            var concatenated = new StreamConcatenator();
            for (int i = 0; i < sequence.Count; i++)
            {
                concatenated.AddStream(DigitSequenceLibrary.GetDigitClip(sequence[i], digitLanguage));
                if (i < sequence.Count - 1)
                {
                    // The interval is read anew for each gap. For example, 44100 Hz and 0.5 s give
                    // Math.Round(22050) = 22050 silent samples.
                    int delay = (int)Math.Round(Stimulus.SamplingRate * Stimulus.InterDigitInterval.GetDuration());
                    // A zero-length gap adds no stream, so the clips then play back to back.
                    if (delay > 0)
                    {
                        concatenated.AddStream(new SilenceStream(1, delay));
                    }
                }
            }

            return concatenated;
        }
    }
}
