namespace Cognitive.CorsiBlocks
{
    public enum CorsiStateTrigger
    {
        /// <summary>
        /// Init is 0 and the default trigger. MAX equals 10, which counts both SplitSelect entries.
        /// </summary>
        Init,           // Beginning of each loop and initial state
        Explanation,    // Explanation of the loop
        ITI,            // Intertrial Interval, entered from WaitToCue
        PreCue,         // Tidying up before cue, entered from ITI
        Cue,            // Cue leads to spanning purple, blue, or pink in ForwardSequence, or turning red in ReverseSequence
        Selection,      // Selection wait
        SplitSelect1,   	// Select 1 of 2
        SplitSelect2,   	// Select 2 of 2                            
        Distractor,     // A deliberate distractor. Used in simple/complex/sequencing Corsi.
        End,            // Done with this part of the task
        MAX
    }
}
