using GeneralTask.Algorithm;

namespace PasatPlusTraining
{
    /// <summary>
    /// One trial: the number behind the meteor (CueNumber1) and the new number (CueNumber2), whose sum is the answer.
    /// Once answered, the algorithm fills in the answer.
    /// </summary>
    public class PasatSingleCueAlgorithmValue : IGeneralAlgorithmValue
    {
        /// <summary>
        /// Zero-based position within the current block. It restarts at 0 for every new block.
        /// </summary>
        public int SequenceIndex { get; private set; }
        public int CueNumber1 { get; private set; }
        public int CueNumber2 { get; private set; }
        public bool IsPractice { get; private set; }

        /// <summary>The trial opens a new block, so the task explains it first.</summary>
        public bool hasResetForExplanation;

        /// <summary>
        /// Zero and false until SetResult fills them in after the answer.
        /// </summary>
        public int SelectedNumber { get; set; }
        public bool IsCorrect { get; set; }

        public PasatSingleCueAlgorithmValue(int sequenceIndex, int cueNumber1, int cueNumber2, bool isPractice)
        {
            SequenceIndex = sequenceIndex;
            CueNumber1 = cueNumber1;
            CueNumber2 = cueNumber2;
            IsPractice = isPractice;
        }
    }
}
