/*
 * Counts through a fixed number of trials. GetValue reports the current index, SetResult ignores
 * its argument and advances the index by one, and IsDone becomes true once the index reaches
 * SequenceLength. For example, a length of 3 yields the values 0, 1 and 2, and IsDone is true
 * after the third SetResult.
 */
using UnityEngine;
using GeneralTask.Task;


namespace GeneralTask.Algorithm
{
    // MARK:  SimpleSequenceAlgorithmConfig

    public class SimpleSequenceAlgorithmConfig : IGeneralAlgorithmConfig
    {
        public int SequenceLength { get; private set; }
        public SimpleSequenceAlgorithmConfig(int sequenceLength)
        {
            SequenceLength = sequenceLength;
        }
    }

    public class SimpleSequenceAlgorithmValue : IGeneralAlgorithmValue
    {
        public int SequenceIndex { get; private set; }
        public SimpleSequenceAlgorithmValue(int sequenceIndex)
        {
            SequenceIndex = sequenceIndex;
        }
    }

    public class SimpleSequenceAlgorithm : IGeneralAlgorithm
    {
        protected SimpleSequenceAlgorithmConfig _config = null;
        protected int _sequenceIndex = 0;

        public IGeneralAlgorithm Initialize(IGeneralAlgorithmConfig config)
        {
            // The "as" cast gives null for any other config type, and IsDone then reports done at
            // once, so no trials run.
            _config = config as SimpleSequenceAlgorithmConfig;
            return this;
        }

        public bool IsDone()
        {
            // A SequenceLength of zero or less is done from the start.
            return _config == null || _sequenceIndex >= _config.SequenceLength;
        }

        public void SetResult(IGeneralAlgorithmResult result = null)
        {
            _sequenceIndex++;
        }

        public IGeneralAlgorithmValue GetValue()
        {
            return new SimpleSequenceAlgorithmValue(_sequenceIndex);
        }

        public IGeneralAlgorithmValue GetPropertiesAsValue()
        {
            return null;
        }
    }
}
