namespace Stimuli.MultiBurst
{
    // Masker distribution indicates how masking tones are positioned
    [RALNOFEN.Parameters.PropertyGroupTitle("Masker Distribution", "")]
    public interface IMaskerDistribution : RALNOFEN.Parameters.IPropertyGroup
    {
        /// <summary>
        /// Tells whether targets are part of the masker pool. Compare IntervalMirroring, where
        /// TargetExclusion keeps them out.
        /// </summary>
        bool GetUsesTargets();
        /// <summary>
        /// Returned as IEnumerable&lt;int&gt;. Copy it to a list before enumerating it twice,
        /// because an implementation may yield its values lazily.
        /// </summary>
        System.Collections.Generic.IEnumerable<int> GetPartitions(int toneCount);
    }

    // Chord window indicates what windowing options are available
    [RALNOFEN.Parameters.PropertyGroupTitle("Chord Window", "")]
    public interface IChordWindow : RALNOFEN.Parameters.IPropertyGroup
    {
        RALNOFEN.Audio.Windowing.Function GetWindowingFunction();
        double GetWindowSkirtDuration();
    }

    // Composition will infer the frequency boundaries from the bounds
    // Used if we have some other property group that is responsible for presenting the tones
    [RALNOFEN.Parameters.PropertyGroupTitle("Tone Composition", "")]
    public interface IToneComposition : RALNOFEN.Parameters.IPropertyGroup
    {
        // How many tones do we have to select from?
        int GetDiscreteToneCount();

        // What are the frequency boundaries for the count of tones?
        double GetFrequencyLowerBound();
        /// <summary>
        /// These bounds frame the GetDiscreteToneCount tones. GetClosestToneIndex maps a frequency
        /// back into that index range.
        /// </summary>
        double GetFrequencyUpperBound();

        // Get one of the composed tones from its given index
        // Exactly GetDiscreteToneCount() - 1 calls can be made to this function
        RALNOFEN.Audio.ComplexCarrierTone GetTone(int index);

        // Return the closest matching tone to the provided one
        int GetClosestToneIndex(double frequency);
    }
}
