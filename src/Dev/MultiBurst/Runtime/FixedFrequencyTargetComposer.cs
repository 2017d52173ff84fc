/*
 * Two target composers that decide which cells of the chord grid carry the target: one places a
 * single tone at a set frequency, the other places a set number of tones at random free positions.
 * Each answers ComposeTargets by calling the GenerateTargetTones extension for the interface it
 * implements, and that extension reads back the count, frequency and Randomizer members defined
 * here. Both keep only a getter for a System.Random, supplied through AssignRandomizer. That call
 * has to come before ComposeTargets, because Randomizer invokes the stored delegate and the
 * delegate is unset until then.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using RALNOFEN.Parameters;
using RALNOFEN.Audio;

namespace Stimuli.MultiBurst
{
    [PropertyChoiceTitle ("Target Frequency", "")]
    [EnumDropdownDisplay ("GenerationFrequency", "Generation Frequency", 2, "GenFreq023")]
    [DoubleFieldDisplay ("Value", "Target Tone Frequency", 1000.0, 1.0, 100000.0, "Hz")]
    [DoubleFieldDisplay ("LowerBound", "Target Tone Frequency Lower Bound", 900.0, 1.0, 100000.0, "Hz")]
    [DoubleFieldDisplay ("UpperBound", "Target Tone Frequency Upper Bound", 1111.0, 1.0, 100000.0, "Hz")]
    [DoubleFieldDisplay ("CentralValue", "Target Tone Frequency Central Value", 1000.0, 1.0, 100000.0, "Hz")]
    [DoubleFieldDisplay ("RovingRadius", "Target Tone Frequency Roving Radius", 100.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay ("RovingRadialFactor", "Target Tone Frequency Roving Radial Factor", 2.0, 1.0, 100000.0, "")]
    public class FixedFrequencyTargetComposer : StimulusPropertyGroup, IFixedTargetToneComposition, ITargetComposition, IRandomizer
    {
        /// <summary>
        /// A delegate rather than a stored Random, so each Randomizer read calls it and gets
        /// whatever instance it returns at that moment.
        /// </summary>
        private Func<System.Random> randomizerGetter;

        [AppendSelection (typeof (FixedSimpleValueBehavior <double>), typeof (RovingSimpleDoubleValueBehavior))]
        public ISimpleValueBehavior <double> TargetFrequencyBehavior { get; set; }
         
        /// <summary>
        /// The index is ignored and every index gets the behavior's value. Since GetTargetToneCount
        /// returns 1, GenerateTargetTones only asks for index 0.
        /// </summary>
        double IFixedTargetToneComposition.GetTargetFrequency (int index)
        {
            return TargetFrequencyBehavior.GetValue ();
        }

        int IFixedTargetToneComposition.GetTargetToneCount ()
        {
            return 1;
        }

        System.Random IFixedTargetToneComposition.Randomizer
        {
            get { return this.Randomizer; }
        }

        List <ComplexCarrierTone> ITargetComposition.ComposeTargets (ITargetToneCoherence targetToneCoherence, ITargetProtectiveDecoherence targetProtectiveDecoherence, IToneComposition toneComposer, int[,] toneMask)
        {
            // toneComposer is passed on because this path maps the frequency to the nearest
            // discrete tone column. The list it returns holds the carrier that the mask refers to
            // with TONE_INDEX + 0.
            return (this as IFixedTargetToneComposition).GenerateTargetTones (targetToneCoherence, targetProtectiveDecoherence, toneComposer, toneMask);
        }

        protected System.Random Randomizer
        {
            get { return this.randomizerGetter (); }
        }

        void IRandomizer.AssignRandomizer (System.Func <System.Random> randomizerGetter)
        {
            this.randomizerGetter = randomizerGetter;
        }
    }

    [PropertyChoiceTitle ("Target Chord", "")]
    [EnumDropdownDisplay ("GenerationFrequency", "Generation Frequency", 0, "GenFreq0123")]
    [IntFieldDisplay ("Value", "Target Tone Count", 8, 1, 10000, "tones")]
    [IntFieldDisplay ("LowerBound", "Tone Count Lower Bound", 6, 1, 10000, "tones")]
    [IntFieldDisplay ("UpperBound", "Tone Count Upper Bound", 10, 1, 10000, "tones")]
    [IntFieldDisplay ("CentralValue", "Tone Count Central Value", 8, 1, 10000, "tones")]
    [IntFieldDisplay ("RovingRadius", "Tone Count Roving Radius", 2, 0, 10000, "tones")]
    public class FlatChordTargetComposer : StimulusPropertyGroup, IRandomTargetTonesComposition, ITargetComposition, IRandomizer
    {
        private Func<System.Random> randomizerGetter;

        System.Random IRandomTargetTonesComposition.Randomizer
        {
            get { return this.Randomizer; }
        }

        [AppendSelection (typeof (FixedSimpleValueBehavior <int>), typeof (RovingIntValueBehavior))]
        public ISimpleValueBehavior <int> TargetCountBehavior { get; set; }

        int IRandomTargetTonesComposition.GetTargetToneCount ()
        {
            // Sets how many tones the random path tries to place; fewer end up marked if a chord
            // runs out of free cells.
            return TargetCountBehavior.GetValue ();
        }

        List <ComplexCarrierTone> ITargetComposition.ComposeTargets (ITargetToneCoherence targetToneCoherence, ITargetProtectiveDecoherence targetProtectiveDecoherence, IToneComposition toneComposer, int[,] toneMask)
        {
            // toneComposer is not forwarded. This path marks free cells as TONE_RENDER_TARGET and
            // returns an empty list, so the renderer takes those tones from the tone composition
            // by column.
            return (this as IRandomTargetTonesComposition).GenerateTargetTones (targetToneCoherence, targetProtectiveDecoherence, toneMask);
        }

        protected System.Random Randomizer
        {
            get { return this.randomizerGetter (); }
        }

        void IRandomizer.AssignRandomizer (System.Func <System.Random> randomizerGetter)
        {
            this.randomizerGetter = randomizerGetter;
        }
    }
}
