/*
 * Renders one interval of the burst stimulus by building an integer mask of chords by discrete
 * tones, filling it with target and masker cells, then turning each chord row into audio.
 * BuildBuffer lets the target composer place targets first, then spreads maskers over spectral
 * bands chord by chord. MarkTone records each tone's span and blocks free cells around it, and
 * SelectRandomTone picks among the free cells. Intervals can reuse the index-0 target interval's
 * mask through instance fields and two static events: PrepareForBuilding resets them, the index-0
 * interval publishes, and the other intervals wait for it for up to five seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using UnityEngine;

using RALNOFEN.Audio;
using RALNOFEN.Audio.Filters;
using RALNOFEN.Mathematics;

namespace Stimuli.MultiBurst
{
    public class MultiBurstRenderer : SoundBase
    {
        /// <summary>
        /// Mask cell codes. 0 is free and 3 is blocked, so no tone may be drawn into a blocked
        /// cell. 1 renders the column's tone as a target and 2 renders it as a masker. Any value of
        /// 4 or more renders the target carrier at position value − TONE_INDEX in the composer's
        /// list.
        /// </summary>
        public const int TONE_FREE = 0;
        public const int TONE_RENDER_TARGET = 1;
        public const int TONE_RENDER_MASKER = 2;
        public const int TONE_BLOCKED = 3;
        public const int TONE_INDEX = 4;

        private MultiBurstStim Stimulus { get { return stimBase as MultiBurstStim; } }

        public MultiBurstRenderer (MultiBurstStim stimulus)
            : base (stimulus)
        {
        }

        /// <summary>
        /// A copy of the index-0 target interval's mask, taken after target placement or after
        /// masker placement depending on the mirroring mode. Other intervals clone it again, so no
        /// interval edits another interval's mask.
        /// </summary>
        int[,] toneMaskTemplate;
        /// <summary>
        /// The target carrier list that goes with the template, so mirrored intervals that render
        /// targets resolve values of TONE_INDEX and up to the same carriers.
        /// </summary>
        List<ComplexCarrierTone> carrierToneSupplementalTemplate;

        /// <summary>
        /// Static, so every renderer instance shares these signals. targetBuilt is set once the
        /// template holds the targets (TargetExclusion), and maskersBuilt once it also holds the
        /// maskers (MaskerSelection).
        /// </summary>
        static ManualResetEventSlim targetBuilt = new ManualResetEventSlim (false);
        static ManualResetEventSlim maskersBuilt = new ManualResetEventSlim (false);

        public override void PrepareForBuilding ()
        {
            // Must run before intervals are built; otherwise a wait could return at once on an
            // event still set from the previous build and copy a stale template.
            targetBuilt.Reset ();
            maskersBuilt.Reset ();
            carrierToneSupplementalTemplate = null;
        }

        protected override IBGCStream BuildBuffer (bool target, int index)
        {
            if (!target && index == 0)
            {
                throw new Exception ("This stim expects target=true when index==0");
            }
            // Only the index-0 target call composes first and publishes the templates. A call with
            // target set at another index still renders targets, taken from its own composition or
            // from the template.
            bool targetInterval = target && index == 0;

            // Retrieve parameters from Stimulus common to all intervals:
            int numChords = Stimulus.ChordCount.GetChordCount (target);

            // Lengths in samples: each value is the parameter times SamplingRate, rounded, so 0.05
            // at 44100 gives 2205. The duration is queried separately for each chord.
            int[] chordDurations = new int[numChords];
            int[] interChordIntervals = new int[numChords];
            // Stops one chord short, so the last chord gets a duration but keeps an inter-chord
            // interval of 0 and has no trailing gap. numChords must be at least 1, because the
            // next line indexes numChords − 1.
            for (int cc = 0; cc < numChords - 1; ++cc)
            {
                chordDurations [cc] = (int)Math.Round (Stimulus.SamplingRate * Stimulus.ChordDuration.GetChordDuration (target));
                interChordIntervals [cc] = (int)Math.Round (Stimulus.SamplingRate * Stimulus.InterChordInterval.GetInterChordInterval ());
            }
            chordDurations [numChords - 1] = (int)Math.Round (Stimulus.SamplingRate * Stimulus.ChordDuration.GetChordDuration (target));

            int numTones = Stimulus.ToneComposition.GetDiscreteToneCount ();

            // Generate Tone Mask:

            int[,] toneMask = null;
            List<ComplexCarrierTone> targetTones = null;
            // Only the index-0 target interval starts from a fresh all-free mask, plus every
            // interval under Randomized mirroring. A Randomized call without target places no
            // targets, so its maskers may use any cell. Under the two mirroring modes, other
            // intervals get the mask from the template below.
            if (targetInterval)
            {
                toneMask = new int[numChords, numTones];
                targetTones = Stimulus.TargetComposition.ComposeTargets (Stimulus.TargetToneCoherence, Stimulus.TargetProtectiveDecoherence, Stimulus.ToneComposition, toneMask);
            }
            else if (Stimulus.MaskerProperties.GetIntervalMirroring () == IntervalMirroring.Randomized)
            {
                toneMask = new int[numChords, numTones];

                if (target)
                {
                    targetTones = Stimulus.TargetComposition.ComposeTargets (Stimulus.TargetToneCoherence, Stimulus.TargetProtectiveDecoherence, Stimulus.ToneComposition, toneMask);
                }
            }

            // Mirror another interval technology:
            if (Stimulus.MaskerProperties.GetIntervalMirroring () == IntervalMirroring.TargetExclusion)
            {
                // Under TargetExclusion, the copied mask keeps the target cells and their blocked
                // zone, so other intervals place maskers around the same spots. Those cells stay
                // silent when target is false, because only target calls render them.
                if (targetInterval)
                {
                    // Cloned so that later masker placement in this interval does not alter the
                    // template.
                    toneMaskTemplate = toneMask.Clone () as int[,];
                    if (targetTones != null)
                    {
                        carrierToneSupplementalTemplate = new List<ComplexCarrierTone> (targetTones);
                    }
                    targetBuilt.Set ();
                }
                else
                {
                    // If the index-0 interval has not published within 5000 ms, the build throws
                    // rather than read a null template.
                    if (!targetBuilt.Wait (5000))
                    {
                        throw new Exception ("Bailed out of wait after 5 seconds");
                    }
                    toneMask = toneMaskTemplate.Clone () as int[,];
                    // Only target calls need the carriers. The list is copied so that each
                    // interval owns its own list.
                    if (target && carrierToneSupplementalTemplate != null)
                    {
                        targetTones = new List<ComplexCarrierTone> (carrierToneSupplementalTemplate);
                    }
                }
            }

            // Randomize Maskers and Target Supported Tones:
            if (targetInterval || Stimulus.MaskerProperties.GetIntervalMirroring () != IntervalMirroring.MaskerSelection)
            {
                // Partitions are used as ascending exclusive upper bounds of spectral bands over
                // the tone columns, with the first band starting at 0. Under MaskerSelection, only
                // the index-0 target interval gets here.
                int[] targetChordMaskerPartitions = Stimulus.MaskerProperties.GetMaskerDistribution ().GetPartitions (toneMask.GetLength (1)).ToArray ();
                int[] actualMaskerTonesByTemporalChord = new int[targetChordMaskerPartitions.Length];
                for (int cc = 0; cc < toneMask.GetLength (0); ++cc)
                {
                    // Maskers needed in this chord are the chord tone count minus the target cells
                    // already present. They are split evenly across the bands, with the remainder
                    // handed out one at a time, so 10 maskers over 3 bands gives 3 per band plus 1
                    // extra.
                    int maskerTonesToAssign = Stimulus.ChordToneCount.GetChordToneCount (target) - CountTargetTones (toneMask, cc);
                    int averageMaskersPerPartition = maskerTonesToAssign / targetChordMaskerPartitions.Length;
                    int additionalMaskers = maskerTonesToAssign % targetChordMaskerPartitions.Length;

                    int spectralLowerBound = 0;
                    // The first pass counts maskers already present in each band, carried in from
                    // earlier chords whose masker span reaches this chord. A band already above
                    // the average uses up one extra slot.
                    for (int tt = 0; tt < targetChordMaskerPartitions.Length; ++tt)
                    {
                        actualMaskerTonesByTemporalChord [tt] = CountMaskers (toneMask, cc, spectralLowerBound, targetChordMaskerPartitions [tt]);
                        if (actualMaskerTonesByTemporalChord [tt] > averageMaskersPerPartition)
                        {
                            --additionalMaskers;
                        }

                        spectralLowerBound = targetChordMaskerPartitions [tt];
                    }

                    spectralLowerBound = 0;
                    for (int tt = 0; tt < targetChordMaskerPartitions.Length; ++tt)
                    {
                        int partitionAdditionalMaskers = 0;
                        // A band gets an extra when a draw in [0, bands left) falls below the
                        // extras left. With 1 extra and 3 bands, the first band takes it with
                        // chance 1/3, otherwise the second with 1/2, otherwise the last for
                        // certain. Bands already above the average are skipped.
                        if ((additionalMaskers > 0) && (actualMaskerTonesByTemporalChord [tt] <= averageMaskersPerPartition) && (Randomizer.Next (0, targetChordMaskerPartitions.Length - tt) < additionalMaskers))
                        {
                            --additionalMaskers;
                            partitionAdditionalMaskers = 1;
                        }
                        // Adds only this band's shortfall; if carried-in maskers meet or exceed
                        // the quota, the loop does not run.
                        for (int pmm = averageMaskersPerPartition + partitionAdditionalMaskers - actualMaskerTonesByTemporalChord [tt]; pmm > 0; --pmm)
                        {
                            // Both the draw and the blocked window are limited to this band's
                            // columns.
                            int markedTone = SelectRandomTone (Randomizer, toneMask, cc, spectralLowerBound, targetChordMaskerPartitions [tt]);
                            // -1 means the band has no free cell left. The slot is dropped, so the
                            // chord ends up with fewer maskers than asked.
                            if (markedTone != -1)
                            {
                                MarkTone (toneMask, cc, markedTone, Stimulus.MaskerCoherence.GetMaskerTemporalCoherence (), Stimulus.MaskerDecoherence.GetDecoherencePattern (), Stimulus.MaskerDecoherence.GetTemporalDecoherence (), Stimulus.MaskerDecoherence.GetSpectralDecoherence (), TONE_RENDER_MASKER, spectralLowerBound, targetChordMaskerPartitions [tt]);
                            }
                        }

                        spectralLowerBound = targetChordMaskerPartitions [tt];
                    }
                }
            }

            // Mirror another interval technology:
            if (Stimulus.MaskerProperties.GetIntervalMirroring () == IntervalMirroring.MaskerSelection)
            {
                if (targetInterval)
                {
                    toneMaskTemplate = toneMask.Clone () as int[,];
                    if (targetTones != null)
                    {
                        carrierToneSupplementalTemplate = new List<ComplexCarrierTone> (targetTones);
                    }
                    maskersBuilt.Set ();
                }
                else
                {
                    if (!maskersBuilt.Wait (5000))
                    {
                        throw new Exception ("Bailed out of wait after 5 seconds");
                    }
                    toneMask = toneMaskTemplate.Clone () as int[,];
                    if (target && carrierToneSupplementalTemplate != null)
                    {
                        targetTones = new List<ComplexCarrierTone> (carrierToneSupplementalTemplate);
                    }
                }
            }

            // Render Stimulus:
            StreamConcatenator finalStream = new StreamConcatenator ();
            List<ComplexCarrierTone> targetToneCollection = new List<ComplexCarrierTone> ();
            List<ComplexCarrierTone> maskerToneCollection = new List<ComplexCarrierTone> ();
            for (int cc = 0; cc < toneMask.GetLength (0); ++cc)
            {
                targetToneCollection.Clear ();
                maskerToneCollection.Clear ();
                for (int tt = 0; tt < toneMask.GetLength (1); ++tt)
                {
                    // Target cells are rendered only in calls with target set. Values of
                    // TONE_INDEX and up also need a carrier list.
                    if (target && (toneMask [cc, tt] == TONE_RENDER_TARGET || ((toneMask [cc, tt] >= TONE_INDEX) && (targetTones != null))))
                    {
                        ComplexCarrierTone tone;
                        if (toneMask [cc, tt] == TONE_RENDER_TARGET)
                        {
                            tone = Stimulus.ToneComposition.GetTone (tt);
                        }
                        else
                        {
                            // Value 4 + i takes carrier i, which has its own frequency and phase
                            // rather than this column's discrete tone.
                            tone = targetTones [toneMask [cc, tt] - TONE_INDEX];
                        }
                        targetToneCollection.Add (tone);
                    }
                    else if (toneMask [cc, tt] == TONE_RENDER_MASKER)
                    {
                        maskerToneCollection.Add (Stimulus.ToneComposition.GetTone (tt));
                    }
                }

                IBGCStream toneBuffer;
                if (target)
                {
                    // Generate a transformed sample for each carrier tone in the stimulus
                    IBGCStream targetBuffer = Stimulus.TargetChordTransforms.ApplyTransforms (Stimulus.Waveform.GetStream (targetToneCollection), target);
                    IBGCStream maskerBuffer = Stimulus.MaskerChordTransforms.ApplyTransforms (Stimulus.Waveform.GetStream (maskerToneCollection), target);
                    // Targets and maskers each get their own transforms, are summed and cut to the
                    // chord length, then pass through the combined transforms.
                    IBGCStream transformedChordBuffer = new StreamAdder (new IBGCStream[] { targetBuffer, maskerBuffer }).Truncate (chordDurations [cc]);
                    toneBuffer = Stimulus.CombinedChordTransforms.ApplyTransforms (transformedChordBuffer, target);
                }
                else
                {
                    IBGCStream transformedChordBuffer = Stimulus.MaskerChordTransforms.ApplyTransforms (Stimulus.Waveform.GetStream (maskerToneCollection), target);
                    toneBuffer = Stimulus.CombinedChordTransforms.ApplyTransforms (transformedChordBuffer.Truncate (chordDurations [cc]), target);
                }

                // A positive gap is applied with Center (0, interval); negative intervals are
                // rejected.
                if (interChordIntervals [cc] > 0)
                {
                    toneBuffer = toneBuffer.Center (0, interChordIntervals [cc]);
                }
                else if (interChordIntervals [cc] < 0)
                {
                    throw new NotSupportedException ();
                }

                finalStream.AddStream (toneBuffer);
            }

            return finalStream;
        }

        /// <summary>
        /// Counts cells that are neither free nor blocked in columns [lowerBound, upperBound) of
        /// one chord; an upperBound of -1 means the whole row.
        /// </summary>
        int CountTones (int[,] toneMask, int chord, int lowerBound, int upperBound = -1)
        {
            if (upperBound == -1)
            {
                upperBound = toneMask.GetLength (1);
            }

            int count = 0;
            for (int ff = lowerBound; ff < upperBound; ++ff)
            {
                if ((toneMask [chord, ff] != TONE_FREE) && (toneMask [chord, ff] != TONE_BLOCKED))
                {
                    ++count;
                }
            }
            return count;
        }

        /// <summary>
        /// Uses the same range rules as CountTones but counts only masker cells.
        /// </summary>
        int CountMaskers (int[,] toneMask, int chord, int lowerBound, int upperBound = -1)
        {
            if (upperBound == -1)
            {
                upperBound = toneMask.GetLength (1);
            }

            int count = 0;
            for (int ff = lowerBound; ff < upperBound; ++ff)
            {
                if (toneMask [chord, ff] == TONE_RENDER_MASKER)
                {
                    ++count;
                }
            }
            return count;
        }

        /// <summary>
        /// Counts cells that are not free, blocked or masker across the whole row, which means
        /// values 1 and TONE_INDEX upward.
        /// </summary>
        int CountTargetTones (int[,] toneMask, int chord)
        {
            int count = 0;
            for (int ff = 0; ff < toneMask.GetLength (1); ++ff)
            {
                if ((toneMask [chord, ff] != TONE_FREE) && (toneMask [chord, ff] != TONE_BLOCKED) && (toneMask [chord, ff] != TONE_RENDER_MASKER))
                {
                    ++count;
                }
            }
            return count;
        }

        /// <summary>
        /// Places a tone in column tone from onsetChord on, writing renderMarker there for
        /// temporalCoherence chords. Inside the spectral window it turns free cells into blocked
        /// cells, during the span and for temporalDecoherence chords before and after it. Cells
        /// already marked or blocked are left alone, except the tone's own column within the span.
        /// The window is clipped to [specLowerBound, specUpperBound) and to the grid.
        /// </summary>
        public static void MarkTone (int[,] toneMask, int onsetChord, int tone, int temporalCoherence, DecoherencePattern decoherencePattern, int temporalDecoherence, int spectralDecoherence, int renderMarker, int specLowerBound = 0, int specUpperBound = -1)
        {
            // Turns the count into an offset: 1 covers only the onset chord, 3 covers onset to
            // onset + 2, and 0 or less acts like 1.
            --temporalCoherence;
            if (temporalCoherence < 0)
            {
                temporalCoherence = 0;
            }

            if (specUpperBound == -1)
            {
                specUpperBound = toneMask.GetLength (1);
            }

            // Example: onset 5, coherence 3 and temporal decoherence 2 on 20 chords visit chords 3
            // to 9. Chords 3 and 4 come before the span, 5 to 7 are in it, and 8 and 9 come after.
            int lowerLimit = Math.Max (0, onsetChord - temporalDecoherence);
            int upperLimit = Math.Min (toneMask.GetLength (0), onsetChord + temporalCoherence + temporalDecoherence + 1);
            // Spans spectralDecoherence tones on either side of the tone; tone 10 with a reach of
            // 3 covers columns 7 to 13 before clipping.
            int minBound = Math.Max (specLowerBound, tone - spectralDecoherence);
            int maxBound = Math.Min (specUpperBound, tone + spectralDecoherence + 1);

            for (int cc = lowerLimit; cc < upperLimit; ++cc)
            {
                if (cc < onsetChord)
                {
                    switch (decoherencePattern)
                    {
                        case DecoherencePattern.Rectangular:
                            for (int ff = minBound; ff < maxBound; ++ff)
                            {
                                if (toneMask [cc, ff] == TONE_FREE)
                                {
                                    toneMask [cc, ff] = TONE_BLOCKED;
                                }
                            }
                            break;
                        case DecoherencePattern.Diminishing:
                            for (int ff = minBound; ff < maxBound; ++ff)
                            {
                                if (toneMask [cc, ff] == TONE_FREE)
                                {
                                    // Diminishing blocks a cell when abs(ff − tone) /
                                    // spectralDecoherence ≤ 1 + (cc − onsetChord) /
                                    // temporalDecoherence. With both reaches at 2, the chord just
                                    // before onset blocks columns within 1 of the tone, and two
                                    // chords before blocks only the tone's own column.
                                    double spectralDistance = Math.Abs (ff - tone) / (double)spectralDecoherence;
                                    double maximumSpectralDistance = 1.0 + ((double)(cc - onsetChord) / temporalDecoherence);
                                    if (spectralDistance <= maximumSpectralDistance)
                                    { 
                                        toneMask [cc, ff] = TONE_BLOCKED;
                                    }
                                }
                            }
                            break;
                        default:
                            // An unknown pattern is logged and then handled as Rectangular.
                            Debug.LogError (String.Format ("Unexpected DecoherencePattern: {0}", decoherencePattern));
                            goto case DecoherencePattern.Rectangular;
                    }
                }
                else if (cc > onsetChord + temporalCoherence)
                {
                    switch (decoherencePattern)
                    {
                        case DecoherencePattern.Rectangular:
                            for (int ff = minBound; ff < maxBound; ++ff)
                            {
                                if (toneMask [cc, ff] == TONE_FREE)
                                {
                                    toneMask [cc, ff] = TONE_BLOCKED;
                                }
                            }
                            break;
                        case DecoherencePattern.Diminishing:
                            for (int ff = minBound; ff < maxBound; ++ff)
                            {
                                if (toneMask [cc, ff] == TONE_FREE)
                                {
                                    double spectralDistance = Math.Abs (ff - tone) / (double)spectralDecoherence;
                                    // Mirrors the before-onset rule, measured from the span's last
                                    // chord, so the window narrows with distance past the span.
                                    double maximumSpectralDistance = 1.0 + ((double)(onsetChord + temporalCoherence - cc) / temporalDecoherence);
                                    if (spectralDistance <= maximumSpectralDistance)
                                    { 
                                        toneMask [cc, ff] = TONE_BLOCKED;
                                    }
                                }
                            }
                            break;
                        default:
                            Debug.LogError (String.Format ("Unexpected DecoherencePattern: {0}", decoherencePattern));
                            goto case DecoherencePattern.Rectangular;
                    }
                }
                else
                {
                    // Inside the span, the whole window is blocked first, then the tone's column
                    // is set to renderMarker whatever it held before.
                    for (int ff = minBound; ff < maxBound; ++ff)
                    {
                        if ((toneMask [cc, ff] == TONE_FREE))
                        {
                            toneMask [cc, ff] = TONE_BLOCKED;
                        }
                    }
                    toneMask [cc, tone] = renderMarker;
                }
            }
        }

        /// <summary>
        /// Returns a uniformly chosen free column of one chord within [lowerBound, upperBound), or
        /// logs an error and returns -1 when there is none.
        /// </summary>
        public static int SelectRandomTone (System.Random randomizer, int[,] toneMask, int chord, int lowerBound = 0, int upperBound = -1)
        {
            int freeTones = 0;
            if (upperBound == -1)
            {
                upperBound = toneMask.GetLength (1);
            }

            for (int cc = lowerBound; cc < upperBound; ++cc)
            {
                if (toneMask [chord, cc] == TONE_FREE)
                {
                    ++freeTones;
                }
            }

            if (freeTones == 0)
            {
                Debug.LogError ("Failed to find free tone");
                return -1;
            }

            // Draws k, a rank among the free cells, from [lowerBound, lowerBound + freeTones).
            int selectedTone = randomizer.Next (lowerBound, lowerBound + freeTones);

            // Walks up from lowerBound, moving the pick one column higher for each non-free cell
            // at or below it, and the bound grows with selectedTone. For the row free, blocked,
            // free, masker, free with a draw of 2, the pick moves up to column 4, the third free
            // cell.
            for (int cc = lowerBound; cc < selectedTone + 1; ++cc)
            {
                if (toneMask [chord, cc] != TONE_FREE)
                {
                    ++selectedTone;
                }
            }
            return selectedTone;
        }
    }
}
