namespace Stimuli.MultiBurst
{
    // Parameter group that obtains the number of chords per interval
    [RALNOFEN.Parameters.PropertyGroupTitle("Chord Count", "")]
    [RALNOFEN.Parameters.PropertyGroupInfo("The number of bursts in each interval.")]
    public interface IChordCount : RALNOFEN.Parameters.IPropertyGroup
    {
        // Return the number of chords per interval
        int GetChordCount(bool target);
    }

    // Parameter group that obtains the chord duration
    [RALNOFEN.Parameters.PropertyGroupTitle("Chord Duration", "")]
    [RALNOFEN.Parameters.PropertyGroupInfo("The duration of each burst.")]
    public interface IChordDuration : RALNOFEN.Parameters.IPropertyGroup
    {
        // Count the time to present all chords during an interval
        double GetChordDuration(bool target);
        // Returns the maximum duration of any single chord in an interval
        double GetChordDurationLimit();
    }

    // Parameter group for getting the number of tones per chord in an interval
    [RALNOFEN.Parameters.PropertyGroupTitle("Chord Tone Count", "")]
    public interface IChordToneCount : RALNOFEN.Parameters.IPropertyGroup
    {
        // Return the number of tones per chord
        int GetChordToneCount(bool target);
    }

    // Interface to target tone layout when the set of frequencies is fixed
    public interface IFixedTargetToneComposition : ITargetComposition, RALNOFEN.Parameters.IPropertyGroup, RALNOFEN.Parameters.IRandomizer
    {
        // The Random object is inside the IRandomizer interface
        // It is used for randomizing the tone selection process
        System.Random Randomizer { get; }

        // What frequency is the element at position index?
        double GetTargetFrequency(int index);

        // How many target frequencies do we have to offset?
        int GetTargetToneCount();
    }

    // Parameter interface for getting the time delay at the start of the chord
    [RALNOFEN.Parameters.PropertyGroupTitle("InterChord Interval", "")]
    [RALNOFEN.Parameters.PropertyGroupInfo("The duration between each successive burst (This can be negative to overlap the ramps, but use cautiously).")]
    public interface IInterChordInterval : RALNOFEN.Parameters.IPropertyGroup
    {
        // This is what we've been storing all along
        double GetInterChordInterval();
        // Return the possible upper and lower bound -- use this number to get a proper delay given smaller time ranges
        double GetInterChordIntervalLimit();
    }

    // Parameter group that's responsible for enforcing temporal coherence on masking tones
    [RALNOFEN.Parameters.PropertyGroupTitle("Masking Tone Coherence", "")]
    public interface IMaskerCoherence : RALNOFEN.Parameters.IPropertyGroup
    {
        // Returns the temporal coherence to use when selecting the masking tones
        int GetMaskerTemporalCoherence();
    }

    // Parameter group that's responsible for returning the DiscreteToneComposition property
    [RALNOFEN.Parameters.PropertyGroupTitle("Masking Tone Properties", "")]
    public interface IMaskerProperties : RALNOFEN.Parameters.IPropertyGroup
    {
        /// <summary>
        /// Mirroring and distribution together describe the masker set. Mirroring relates the
        /// maskers to the targets, for example TargetExclusion keeps targets out. The distribution
        /// decides, through GetUsesTargets and GetPartitions, whether targets join the pool and how
        /// a tone count is split.
        /// </summary>
        IntervalMirroring GetIntervalMirroring();
        IMaskerDistribution GetMaskerDistribution();
    }

    // Interface for enforcing a consistent tone during the
    // creation of the target
    public interface IRandomTargetTonesComposition : ITargetComposition, RALNOFEN.Parameters.IPropertyGroup, RALNOFEN.Parameters.IRandomizer
    {
        // The Random object is inside the IRandomizer interface
        // It is used for randomizing the tone selection process
        System.Random Randomizer { get; }

        // How many target frequencies do we have to offset?
        int GetTargetToneCount();
    }

    /// <summary>
    /// IFixedTargetToneComposition and IRandomTargetTonesComposition both extend this interface.
    /// The fixed variant adds GetTargetFrequency for an indexed frequency list, and the random
    /// variant relies only on its Randomizer. ComposeTargets draws from the indexed tones of
    /// toneComposer, under the caller's two-dimensional int toneMask. The target coherence and
    /// protective decoherence groups passed alongside shape how tones are picked across chords.
    /// Both variants also report GetTargetToneCount, the number of targets to compose.
    /// </summary>
    [RALNOFEN.Parameters.PropertyGroupTitle("Target Composition", "")]
    public interface ITargetComposition : RALNOFEN.Parameters.IPropertyGroup
    {
        // Create the target tones from the caller's constraints
        System.Collections.Generic.List<RALNOFEN.Audio.ComplexCarrierTone> ComposeTargets(ITargetToneCoherence targetToneCoherence, ITargetProtectiveDecoherence targetProtectiveDecoherence, IToneComposition toneComposer, int[,] toneMask);
    }

    // Parameter group that modifies the target tone's decoherence properties
    [RALNOFEN.Parameters.PropertyGroupTitle("Target Protective Decoherence", "")]
    public interface ITargetProtectiveDecoherence : RALNOFEN.Parameters.IPropertyGroup
    {
        DecoherencePattern GetDecoherencePattern();
        int GetTemporalDecoherence();
        int GetSpectralDecoherence();
    }

    // Parameter group that's responsible for enforcing temporal coherence on target tones
    [RALNOFEN.Parameters.PropertyGroupTitle("Target Tone Coherence", "")]
    public interface ITargetToneCoherence : RALNOFEN.Parameters.IPropertyGroup
    {
        // Returns the temporal coherence to use when selecting the target tone
        int GetTargetTemporalCoherence();
    }

    // Parameter group that returns a single time delay
    [RALNOFEN.Parameters.PropertyGroupTitle("Time Delay", "")]
    public interface ITimeDelay : RALNOFEN.Parameters.IPropertyGroup
    {
        double GetTimeDelay();
    }

    // Parameter group that returns the ITD value
    [RALNOFEN.Parameters.PropertyGroupTitle("ITD", "")]
    public interface IITD : RALNOFEN.Parameters.IPropertyGroup
    {
        // Returns the time used for delays between chords
        double[] GetTimeDelays();
    }
}
