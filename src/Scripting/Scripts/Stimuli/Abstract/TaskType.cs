namespace Stimuli
{
    /// <summary>
    /// All the different types of carrier arrangements
    /// </summary>
    public enum CarrierScheme
    {
        /// <summary>
        /// Tone is pinned to 0, so later members count up by one and MAX equals the scheme count,
        /// three.
        /// </summary>
        Tone = 0, // The StimuliCarrier will use a single StimuliTone
        ToneCollection, // The StimuliCarrier will use more than one StimuliTone
        Stream, // The StimuliCarrier will use a StimuliStream
        MAX // MAX of schemes
    }

    /// <summary>
    /// How to respond to a tone having an amplitude above the maximum sample value
    /// </summary>
    public enum ClippingResponse
    {
        /// <summary>
        /// The explicit values keep each member's number fixed if the members are reordered.
        /// </summary>
        ThrowError = 0,
        Ignore = 1
    }

    /// <summary>
    /// Indicates what type of modality we're obtaining threshold from
    /// </summary>
    [RALNOFEN.Parameters.PropertyGroupTitle("Modality Type", "ModalityType")]
    [RALNOFEN.Parameters.PropertyGroupInfo("The modality type.")]
    public interface IAvdatModalityType : RALNOFEN.Parameters.IPropertyGroup
    {
        /// <summary>
        /// This is settable, unlike TotalTrialsPerLength, which callers can only read.
        /// </summary>
        int MinimumCorrectTrials { get; set; }
        int TotalTrialsPerLength { get; }
    }

    // Indicates what type of battery stage we're configuring
    [RALNOFEN.Parameters.PropertyGroupTitle("Battery Stage Type", "BatteryStageType")]
    [RALNOFEN.Parameters.PropertyGroupInfo("The type of battery stage to configure.")]
    public interface IBatteryStageConfiguration : RALNOFEN.Parameters.IPropertyGroup
    {
        string BatteryStageName { get; }
    }

    public interface ICRMGridTask
    {
        bool Interruptible { get; }
        bool AutoAdvance { get; }
        double InterTrialInterval { get; }

        /// <summary>
        /// Returns a binary-outcome algorithm, as most task interfaces here do.
        /// ICustomSelectionTask and IResponseCollectionTask return a response-collection algorithm
        /// instead.
        /// </summary>
        RALNOFEN.Parameters.Algorithms.IBinaryOutcomeAlgorithm GetAlgorithm();
    }

    public interface ICRMPipesTask
    {
        RALNOFEN.Parameters.Algorithms.IBinaryOutcomeAlgorithm GetAlgorithm();
    }

    /// <summary>
    /// Describes the composition of a compound tone
    /// </summary>
    [RALNOFEN.Parameters.PropertyGroupTitle("Carrier Composition", "")]
    public interface ICarrierComposition : RALNOFEN.Parameters.IPropertyGroup
    {
        /// <summary>
        /// The scheme names line up with the getters below: Tone with GetCarrierTone,
        /// ToneCollection with GetCarrierTones, and Stream with GetCarrierStream.
        /// </summary>
        CarrierScheme CarrierScheme { get; }

        /// <summary>
        /// The target flag picks between the target and the non-target stimulus, the same bool
        /// pattern used throughout these property groups.
        /// </summary>
        RALNOFEN.Audio.ComplexCarrierTone GetCarrierTone(bool target);
        System.Collections.Generic.IEnumerable<RALNOFEN.Audio.ComplexCarrierTone> GetCarrierTones(bool target);
        RALNOFEN.Audio.IBGCStream GetCarrierStream(bool target);
        Stimuli.Synthesized.IWaveform GetWaveform();
    }

    /// <summary>
    /// Interface to get a tone or set of tones for a trial
    /// </summary>
    [RALNOFEN.Parameters.PropertyGroupTitle("Carrier Distribution", "")]
    public interface ICarrierDistribution : RALNOFEN.Parameters.IPropertyGroup
    {
        /// <summary>
        /// This has the same scheme and tone getters as ICarrierComposition, but no stream or
        /// waveform getter, so Stream has no matching getter here.
        /// </summary>
        CarrierScheme CarrierScheme { get; }

        RALNOFEN.Audio.ComplexCarrierTone GetCarrierTone(bool target);
        System.Collections.Generic.IEnumerable<RALNOFEN.Audio.ComplexCarrierTone> GetCarrierTones(bool target);
    }

    // Property group that obtains a center frequency
    [RALNOFEN.Parameters.PropertyGroupTitle("Center Frequency", "")]
    public interface ICenterFrequency : RALNOFEN.Parameters.IPropertyGroup
    {
        // Returns the center frequency previously set
        double GetCenterFrequency(bool target);
    }

    // Indicates what algorithm should be used for task completion
    [RALNOFEN.Parameters.PropertyGroupTitle("Algorithm", "Algorithm")]
    [RALNOFEN.Parameters.PropertyGroupInfo("Which algorithm to use for stopping the task.")]
    public interface ICorsiBlocksAlgorithm : RALNOFEN.Parameters.IPropertyGroup
    {
        bool IsOnlyNumbersAndCommas();
    }

    public interface ICustomSelectionTask
    {
        /// <summary>
        /// Exactly four button labels are exposed, one property per button.
        /// </summary>
        double InterTrialDuration { get; }
        double InterStimulusDelay { get; }
        string InstructionsText { get; }
        string Button1Text { get; }
        string Button2Text { get; }
        string Button3Text { get; }
        string Button4Text { get; }

        void SubmitAverageResponse(double responseValue);
        RALNOFEN.Parameters.Algorithms.IResponseCollectionAlgorithm GetAlgorithm();
    }

    /// <summary>
    /// Inherits SetOutputStepValue and a response-collection GetAlgorithm from
    /// IResponseCollectionTask.
    /// </summary>
    public interface IDialTaskParameters : IResponseCollectionTask
    {
        // What to display on the screen
        string TitleText { get; }
        string IncreaseText { get; }
        string DecreaseText { get; }
        bool MaskBounds { get; }

        // Timing related
        double InterTrialDuration { get; }
        double InterStimulusDuration { get; }

        // Tone parameters
        double RotationsPerStep { get; }
        /// <summary>
        /// Both of these are counted in whole steps, unlike the double RotationsPerStep above.
        /// </summary>
        int StepRange { get; }
        int InitialStepValue { get; }

        // The sample range will be computed from the step range
        RALNOFEN.Parameters.StepStatus SetStepValue(int stepNumber);
    }

    // Interface to the portion of a digit sequence that are configurable by the user
    public interface IDigitSequenceTask
    {
        // Configurables options
        bool Interruptible { get; } // Can we interrupt the tasks if it was going for too long?
        bool DisplayFeedback { get; } // Does this task display feedback?

        // Timing parameters
        double InterTrialInterval { get; }

        // Configurable digit parameters
        AVDAT.AVDATLanguage DigitLanguage { get; }

        RALNOFEN.Parameters.Algorithms.IBinaryOutcomeAlgorithm GetAlgorithm();
    }

    [RALNOFEN.Parameters.PropertyGroupTitle("InterStimulus Duration", "")]
    public interface IInterStimulusDuration : RALNOFEN.Parameters.IPropertyGroup
    {
        /// <summary>
        /// There is no target flag, so one duration serves target and non-target alike, unlike
        /// ISimulusDuration.
        /// </summary>
        double GetDuration();
    }

    // Parameter group that returns the intertrial interval
    [RALNOFEN.Parameters.PropertyGroupTitle("Intertrial Interval", "")]
    public interface IIntertrialInterval : RALNOFEN.Parameters.IPropertyGroup
    {
        double GetDuration();
    }

    public interface IIntervalTaskParameters
    {
        IntervalStyle IntervalStyle { get; }
        double InterStimulusInterval { get; }
        double MinimumStimulusInterval { get; }
        double InterTrialInterval { get; }
        double FeedbackDuration { get; }
        RALNOFEN.Parameters.Algorithms.IBinaryOutcomeAlgorithm GetAlgorithm();
    }

    // Property group terminology for channel is an issue in auditory only dichotic and dual spatial location tasks
    [RALNOFEN.Parameters.PropertyGroupTitle("Leading Ear", "")]
    public interface ILeadingEar : RALNOFEN.Parameters.IPropertyGroup
    {
        // Indicates what channel we should play on
        RALNOFEN.Audio.AudioChannel Channel();
    }

    [RALNOFEN.Parameters.PropertyGroupTitle("Band", "")]
    public interface IMonitorBand : RALNOFEN.Parameters.IPropertyGroup
    {
        /// <summary>
        /// Computes a single power figure from a raw sample buffer.
        /// </summary>
        double GetPower(float[] samples);
    }

    // Parameter group that returns information about the open interval task
    public interface IOpenIntervalTask
    {
        /// <summary>
        /// This is a method rather than a property like the other intervals, so each call may
        /// return a different value.
        /// </summary>
        double GetPreStimulusInterval();
        double ResponseTimeInterval { get; }
        double FeedbackDuration { get; }
        string InstructionsText { get; }
        string ErrorText { get; }
        double ErrorTextDuration { get; }

        int GetFalseAlarmsForgiven();
        /// <summary>
        /// Receives run totals: the trial count, the mean response time and the false-alarm count.
        /// </summary>
        void NotifyStats(int trialCount, double averageResponseTime, int falseAlarmCount);
        RALNOFEN.Parameters.Algorithms.IBinaryOutcomeAlgorithm GetAlgorithm();
    }

    // Parameter group
    [RALNOFEN.Parameters.PropertyGroupTitle("Presentation", "")]
    public interface IPresentationOptions : RALNOFEN.Parameters.IPropertyGroup
    {
        RALNOFEN.Audio.AudioChannel GetAudioChannel();
    }

    public interface IREABXTask
    {
        // The text that displays on the player's screen
        string TargetLabel { get; }
        string StandardLabel { get; }
        string StimulusLabel { get; }
        string TargetBody { get; }
        string StandardBody { get; }
        string StimulusBody { get; }

        // Timing related
        double InterStimulusInterval { get; }
        double MinimumStimulusInterval { get; }

        // Related to Logic
        int TrialsPerBlock { get; }
        int TargetsPerBlock { get; }
        int CorrectTrialThreshold { get; }

        /// <summary>
        /// Uses the SwipeTargetDirection enum below, where MAX is a bound and not a direction.
        /// </summary>
        SwipeTargetDirection SwipeTargetDirection { get; }
        Stimuli.REABXTask.PrecursorDisplay ShowTargetCue { get; }
        Stimuli.REABXTask.PrecursorDisplay ShowStandardCue { get; }
        bool AllowTargetCueReplay { get; }
        bool AllowStandardCueReplay { get; }
        bool AllowStimReplay { get; }

        RALNOFEN.Parameters.Algorithms.IBinaryOutcomeAlgorithm GetAlgorithm();
    }

    // Property we want about how to collect responses
    public interface IResponseCollectionTask
    {
        // We sometimes want to set a particular value to be associated with this parameter group
        void SetOutputStepValue(double stepValue);

        // What algorithm do we want to use to finish the task?
        RALNOFEN.Parameters.Algorithms.IResponseCollectionAlgorithm GetAlgorithm();
    }

    public interface ISentenceTaskParameters
    {
        // Generic timing details
        double InterTrialInterval { get; }
        double FeedbackDuration { get; }

        // Text/Sound related
        bool MaskSentences { get; }

        RALNOFEN.Parameters.Algorithms.IBinaryOutcomeAlgorithm GetAlgorithm();
    }

    [RALNOFEN.Parameters.PropertyGroupTitle("Stimulus Duration", "")]
    public interface ISimulusDuration : RALNOFEN.Parameters.IPropertyGroup
    {
        double GetStimulusDuration(bool target);
    }

    public interface ISpaceRacePipesTask
    {
        RALNOFEN.Parameters.Algorithms.IBinaryOutcomeAlgorithm GetAlgorithm();
        // How many races per task?
        int GetNumberOfRaces();
        bool loadColocatedBoards();
        bool loadSeparatedBoards();
        bool doTutorialRace();
        bool enableListenButton();
        bool enableDistractors();
        bool enableDistractionSynchronization();
        bool enableAudioTimer();
        bool enableDistractionTimer();
        double audioToDistractionDelay();
    }

    [RALNOFEN.Parameters.PropertyGroupTitle("Stage Precursor", "")]
    public interface IStagePrecursor : RALNOFEN.Parameters.IPropertyGroup
    {
        /// <summary>
        /// Decided against the global runtime context, so the same precursor can run in one state
        /// and be skipped in another.
        /// </summary>
        bool GetShouldRun(RALNOFEN.Scripting.GlobalRuntimeContext globalContext);
        bool CurrentValuesValid();
        void UpdateStateVarRectifier(RALNOFEN.Parameters.InputRectificationContainer rectifier);
    }

    // One or two levels for the except for dichotic task.
    [RALNOFEN.Parameters.PropertyGroupTitle("Stimulus Level", "")]
    public interface IStimulusLevel : RALNOFEN.Parameters.IPropertyGroup
    {
        // How loud, in dB, (generally speaking)?
        double GetStimulusLevel();

        // Are we expecting two values (for dichotic tasks)?
        bool IsDichotic();

        // If we're dichotic, this will be supplied based on who is target first
        (double, double) GetStimulusLevels();
    }

    // Indicates the correct response for this task. Some tasks can behave in both directions (ABX) or only allow one direction.
    [RALNOFEN.Parameters.PropertyGroupTitle("Target Swipe Direction", "")]
    public interface ISwipeTargetDirection : RALNOFEN.Parameters.IPropertyGroup
    {
        SwipeTargetDirection GetTargetSwipeDirection();
    }

    /// <summary>
    /// Indication of which Task to run
    /// </summary>
    public enum StimulusType
    {
        // Main Measurements
        SpectroTemporalModulation = 0,
        /// <summary>
        /// Members count up from SpectroTemporalModulation at 0, so MultiBurst is 1, GapDetection
        /// is 7 and MAX is 8.
        /// </summary>
        MultiBurst,
        FrequencyModulation,
        SingleClick,
        SequentialClick,
        /// <summary>
        /// SpatialRelease keeps its slot, so Glide stays 6 and GapDetection stays 7.
        /// </summary>
        SpatialRelease, // No longer used
        Glide,
        GapDetection,

        MAX // MAX to signal the end of measurements
    }

    /// <summary>
    /// The axis along which a swipe is made
    /// </summary>
    public enum SwipeOrientation
    {
        /// <summary>
        /// UpDown is 0 and LeftRight is 1, so MAX, at 2, is the count of orientations.
        /// </summary>
        UpDown = 0,
        LeftRight,
        MAX
    }

    /// <summary>
    /// The direction of a target swipe
    /// </summary>
    public enum SwipeTargetDirection
    {
        /// <summary>
        /// Right is 0, Left 1, Up 2 and Down 3, so MAX, at 4, bounds the valid directions.
        /// </summary>
        Right = 0,
        Left,
        Up,
        Down,
        MAX
    }

    // Task-related parameters
    [RALNOFEN.Parameters.PropertyGroupTitle("Task Configuration", "")]
    public interface ITaskConfiguration : RALNOFEN.Parameters.IPropertyGroup
    {
        TaskType GetTaskType();
        /// <summary>
        /// Returns the general IAlgorithm rather than a binary-outcome or response-collection one.
        /// </summary>
        RALNOFEN.Parameters.Algorithms.IAlgorithm GetAlgorithm();
    }

    // Parameters that are useful for testing
    [RALNOFEN.Parameters.PropertyGroupTitle("Testing Features", "")]
    public interface ITestingFeatures : RALNOFEN.Parameters.IPropertyGroup
    {
        bool GetDisplayParameters();
        bool GetDisplayFeedback();
        bool GetHideIncomingTransition();
    }

    public interface IYesNoTask
    {
        double InterTrialInterval { get; }
        string PresentationText { get; }
        string ResponseText { get; }
        bool HideButtons { get; }

        // Catch Trial Data
        bool HasTimeout();
        double Timeout { get; }
        string TimeoutText { get; }
        double TimeoutTextDuration { get; }

        // False Alarm Data
        bool HasCatchTrials();
        string ErrorText { get; }
        double ErrorTextDuration { get; }
        int GetNextCatchTrial();
        int GetFalseAlarmsForgiven();
        /// <summary>
        /// Unlike IOpenIntervalTask.NotifyStats, this also reports timeout and catch-trial counts.
        /// </summary>
        void NotifyStats(int trialCount, double averageResponseTime, int timeoutCount, int catchTrialCount, int falseAlarmCount);
        RALNOFEN.Parameters.Algorithms.IBinaryOutcomeAlgorithm GetAlgorithm();
    }
}
