namespace RALNOFEN.Parameters
{
    /// <summary>
    /// When a roving value is drawn: always when the task starts, then at each announced trial or block
    /// when that is its generation frequency (Immediate draws at every read instead).
    /// </summary>
    public static class RovingSchedule
    {
        public static bool IsTaskStart(GenerationPhase phase)
        {
            switch (phase)
            {
                case GenerationPhase.Initialization:
                case GenerationPhase.Initializing:
                case GenerationPhase.TaskInitialization:
                case GenerationPhase.Session:
                case GenerationPhase.Experiment:
                case GenerationPhase.Study:
                    return true;
                default:
                    return false;
            }
        }

        public static bool IsTrial(GenerationPhase phase)
        {
            return phase == GenerationPhase.Trial || phase == GenerationPhase.Generation || phase == GenerationPhase.EveryTaskCycle;
        }

        /// <summary>Whether a value of the given generation frequency is drawn anew when the phase is announced.</summary>
        public static bool Redraws(GenerationPhase generationFrequency, GenerationPhase phase)
        {
            if (IsTaskStart(phase))
            {
                return true;
            }

            switch (generationFrequency)
            {
                case GenerationPhase.Trial:
                    return IsTrial(phase);
                case GenerationPhase.Block:
                    return phase == GenerationPhase.Block;
                default:
                    return false;
            }
        }
    }
}
