/*
 * Holds the stimulus definition whose property groups drive MultiBurstRenderer, plus the two
 * extension methods that place target tones in the renderer's chord-by-tone mask. The stimulus
 * holds its chosen groups, creates the renderer and reports level regulation. BuildBuffer calls
 * ComposeTargets, which reaches one of the extension methods here. Both methods draw one random
 * start chord so the longest target span fits the grid, then place each tone's onset inside that
 * window and mark the tones through MultiBurstRenderer.MarkTone, taking every random draw from the
 * composer's Randomizer.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using RALNOFEN.Parameters;
using RALNOFEN.Audio;
using RALNOFEN.Mathematics;
using RALNOFEN.IO;
using Stimuli.Transforms;
using Stimuli.Synthesized;

namespace Stimuli.MultiBurst {
    [PropertyChoiceTitle ("MultiBurst", "")]
    [PropertyChoiceInfo ("Auditory Scene Analysis stimulus, based on identifying the target interval by the presence of a target series of bursts in the context of a larger field of masking bursts.  Target bursts can be identified by several different characteristics, such as ITD, temporal coherence, etc.")]
    public class MultiBurstStim : StimulusBase {
        /// <summary>
        /// Each AppendSelection lists the group types a property can hold. BuildBuffer reads these
        /// groups, so the ones it uses must be set before rendering.
        /// </summary>
        [AppendSelection (typeof (FixedChordCount), typeof (RovingChordCount))]
        public IChordCount ChordCount { get; set; }

        [AppendSelection (typeof (FixedInterChordInterval), typeof (RovingInterChordInterval))]
        public IInterChordInterval InterChordInterval { get; set; }

        [AppendSelection (typeof (FixedChordDuration), typeof (RovingChordDuration))]
        public IChordDuration ChordDuration { get; set; }

        [AppendSelection (typeof (TransformCollection))]
        [PropertyGroupTitle ("Chord Transforms (Targets)", "")]
        [PropertyGroupInfo ("Transforms applied to the collection of target tones prior to windowing.")]
        public TransformCollection TargetChordTransforms { get; set; }

        [AppendSelection (typeof (TransformCollection))]
        [PropertyGroupTitle ("Chord Transforms (Maskers)", "")]
        [PropertyGroupInfo ("Transforms applied to the collection of masking tones prior to windowing.")]
        public TransformCollection MaskerChordTransforms { get; set; }

        [AppendSelection (typeof (TransformCollection))]
        [PropertyGroupTitle ("Chord Transforms (Combined)", "")]
        [PropertyGroupInfo ("Transforms applied to each chord after windowing.")]
        public TransformCollection CombinedChordTransforms { get; set; }

        [AppendSelection (typeof (FixedChordToneCount), typeof (RovingChordToneCount))]
        public IChordToneCount ChordToneCount { get; set; }

        [AppendSelection (typeof (ToneComposition))]
        public IToneComposition ToneComposition { get; set; }

        [AppendSelection (typeof (FixedFrequencyTargetComposer), typeof (FlatChordTargetComposer))]
        public ITargetComposition TargetComposition { get; set; }

        [AppendSelection (typeof (FixedTargetToneCoherence), typeof (RovingTargetToneCoherence))]
        public ITargetToneCoherence TargetToneCoherence { get; set; }

        [AppendSelection (typeof (FixedTargetProtectiveDecoherence))]
        public ITargetProtectiveDecoherence TargetProtectiveDecoherence { get; set; }

        [AppendSelection (typeof (MaskerProperties))]
        public IMaskerProperties MaskerProperties { get; set; }

        [AppendSelection (typeof (FixedMaskerCoherence), typeof (RovingMaskerCoherence))]
        public IMaskerCoherence MaskerCoherence { get; set; }

        [AppendSelection (typeof (FixedMaskerProtectiveDecoherence))]
        public IMaskerDecoherence MaskerDecoherence { get; set; }

        [AppendSelection (typeof (SineWaveform), typeof (SquareWaveform), typeof (TriangleWaveform))]
        [PropertyGroupTitle ("Tone Waveform", "")]
        public IWaveform Waveform { get; set; }

        public override SoundBase ConstructSound () {
            return new MultiBurstRenderer (this);
        }

        public override bool HasLevelRegulation () {
            // Counts as regulated if the base or the combined transforms regulate level, or if
            // both the target and the masker transforms do; one of those two alone is not enough.
            return base.HasLevelRegulation () || CombinedChordTransforms.HasLevelRegulation () || (TargetChordTransforms.HasLevelRegulation () && MaskerChordTransforms.HasLevelRegulation ());
        }
    }

    public static class FixedTargetToneComposition {
        /// <summary>
        /// Returns one carrier per tone in index order, matching the mask markers TONE_INDEX + i
        /// that point to them.
        /// </summary>
        static public List<ComplexCarrierTone> GenerateTargetTones (this IFixedTargetToneComposition targetComposer, ITargetToneCoherence targetToneCoherence, ITargetProtectiveDecoherence targetProtectiveDecoherence, IToneComposition toneComposer, int[,] toneMask) {
            List<ComplexCarrierTone> carrierTones = new List<ComplexCarrierTone> ();
            int numTargetTones = targetComposer.GetTargetToneCount ();
            int maxTemporalCoherence = 0;
            int[] targetTones = new int[numTargetTones];
            int[] temporalCoherences = new int[numTargetTones];
            int[] toneOnsets = new int[numTargetTones];
            double[] periods = new double[numTargetTones];
            for (int ii = 0; ii < numTargetTones; ++ii) {
                // Coherence is read per tone and clamped to the chord count, so no span exceeds
                // the grid.
                temporalCoherences [ii] = Math.Min (targetToneCoherence.GetTargetTemporalCoherence (), toneMask.GetLength (0));
                if (temporalCoherences [ii] > maxTemporalCoherence) {
                    maxTemporalCoherence = temporalCoherences [ii];
                }
                periods [ii] = targetComposer.GetTargetFrequency (ii);
                // periods holds the value from GetTargetFrequency. The mask column is the nearest
                // discrete tone, while the carrier keeps this exact frequency.
                targetTones [ii] = toneComposer.GetClosestToneIndex (periods [ii]);
            }

            // Draws the start from [0, chords − longest span], so the longest span fits; 20 chords
            // and a longest span of 10 allow starts 0 to 10.
            int headOffset = targetComposer.Randomizer.Next (0, toneMask.GetLength (0) - maxTemporalCoherence + 1);

            for (int ii = 0; ii < numTargetTones; ++ii) {
                toneOnsets [ii] = headOffset;
                if (temporalCoherences [ii] < maxTemporalCoherence) {
                    // Shorter spans shift by up to the difference and stay within the longest
                    // span's window, so a span of 8 under 10 starts 0 to 2 chords later.
                    toneOnsets [ii] += targetComposer.Randomizer.Next (0, maxTemporalCoherence - temporalCoherences [ii] + 1);
                }
            }

            for (int ii = 0; ii < numTargetTones; ++ii) {
                // Marked in index order; if two tones map to the same column, the later marker
                // overwrites the earlier one inside its span.
                MultiBurstRenderer.MarkTone (toneMask, toneOnsets [ii], targetTones [ii], temporalCoherences [ii], targetProtectiveDecoherence.GetDecoherencePattern (), targetProtectiveDecoherence.GetTemporalDecoherence (), targetProtectiveDecoherence.GetSpectralDecoherence (), MultiBurstRenderer.TONE_INDEX + ii);
                // One phase per tone on the unit circle, drawn after all the onset draws.
                carrierTones.Add (new ComplexCarrierTone (periods [ii], Complex64.FromPolarCoordinates (1.0, Math.PI * 2.0 * targetComposer.Randomizer.NextDouble ())));
            }
            return carrierTones;
        }
    }

    public static class RandomTargetTonesComposition {
        /// <summary>
        /// Same span and onset logic as above, except the tone columns are drawn from free cells
        /// and marked TONE_RENDER_TARGET. The returned list is empty.
        /// </summary>
        static public List<ComplexCarrierTone> GenerateTargetTones (this IRandomTargetTonesComposition composer, ITargetToneCoherence targetToneCoherence, ITargetProtectiveDecoherence targetProtectiveDecoherence, int[,] toneMask) {
            int numTargetTones = composer.GetTargetToneCount ();
            int maxTemporalCoherence = 0;
            int[] targetTones = new int[numTargetTones];
            int[] temporalCoherences = new int[numTargetTones];
            int[] toneOnsets = new int[numTargetTones];
            for (int ii = 0; ii < numTargetTones; ++ii) {
                temporalCoherences [ii] = Math.Min (targetToneCoherence.GetTargetTemporalCoherence (), toneMask.GetLength (0));
                if (temporalCoherences [ii] > maxTemporalCoherence) {
                    maxTemporalCoherence = temporalCoherences [ii];
                }
                // -1 marks a tone not yet placed.
                targetTones [ii] = -1;
            }

            int headOffset = composer.Randomizer.Next (0, toneMask.GetLength (0) - maxTemporalCoherence + 1);

            for (int ii = 0; ii < numTargetTones; ++ii) {
                toneOnsets [ii] = headOffset;
                if (temporalCoherences [ii] < maxTemporalCoherence) {
                    toneOnsets [ii] += composer.Randomizer.Next (0, maxTemporalCoherence - temporalCoherences [ii] + 1);
                }
            }

            // Sweeps the window's chords in order and places each tone at its onset chord, so
            // later-starting tones draw from cells still free after earlier tones blocked their
            // zones. Every onset falls in this range.
            for (int cc = headOffset; cc < headOffset + maxTemporalCoherence; ++cc) {
                for (int ii = 0; ii < numTargetTones; ++ii) {
                    if ((cc == toneOnsets [ii]) && (targetTones [ii] == -1)) {
                        // The draw covers the whole row. On -1 the tone is left out, so fewer
                        // tones than the count can be marked.
                        targetTones [ii] = MultiBurstRenderer.SelectRandomTone (composer.Randomizer, toneMask, cc);
                        if (targetTones [ii] != -1) {
                            MultiBurstRenderer.MarkTone (toneMask, toneOnsets [ii], targetTones [ii], temporalCoherences [ii], targetProtectiveDecoherence.GetDecoherencePattern (), targetProtectiveDecoherence.GetTemporalDecoherence (), targetProtectiveDecoherence.GetSpectralDecoherence (), MultiBurstRenderer.TONE_RENDER_TARGET);
                        }
                    }
                }
            }

            return new List<ComplexCarrierTone> ();
        }
    }
}
