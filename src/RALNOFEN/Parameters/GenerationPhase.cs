namespace RALNOFEN.Parameters
{
    /// <summary>
    /// When a randomized value is drawn anew. The first four are the frequencies a user picks
    /// (<see cref="GenerationParameters"/> lists them by number); the rest name the moments that
    /// the various task engines announce through <c>StimulusPropertyGroup.InitiatePhase</c>:
    /// task start (<see cref="Initializing"/>, <see cref="TaskInitialization"/>, <see cref="Experiment"/>, <see cref="Study"/>)
    /// and each trial (<see cref="Generation"/>, <see cref="EveryTaskCycle"/>).
    /// </summary>
    public enum GenerationPhase
    {
        /// <summary>Drawn once, when the task is initialized.</summary>
        Initialization = 0,
        /// <summary>Drawn every time the value is read.</summary>
        Immediate = 1,
        /// <summary>Drawn before each trial.</summary>
        Trial = 2,
        /// <summary>Drawn before each block of trials.</summary>
        Block = 3,
        Session = 4,
        Experiment = 5,
        Study = 6,
        Initializing = 7,
        TaskInitialization = 8,
        Generation = 9,
        EveryTaskCycle = 10,
        PreSequence = 11,
        TTPresentation = 12,
        MultithreadedPresentation = 13,
        TASK_ASSIGNMENT = 14,
        TASK_SELECTION = 15,
        STIMULUS_ASSIGNMENT = 16,
        STIMULUS_GENERATION = 17,
        None = 18,
        Unknown = 19
    }
}
