/*
 * Counts trials up to a fixed length. Each SetResult adds one to the index whatever the result,
 * GetValue reports the current index, and IsDone turns true once the index reaches SequenceLength.
 * With length 3, the values 0, 1 and 2 are handed out and then IsDone is true.
 */
using UnityEngine;

namespace KBGeneralTask.Algorithm
{
    public class SimpleSequenceAlgorithmConfig : IGeneralAlgorithmConfig
    {
        public SimpleSequenceAlgorithmConfig(int sequenceLength)
        {
            SequenceLength = sequenceLength;
        }

        public int SequenceLength{get;private set;}

    }

    public class SimpleSequenceAlgorithmValue : IGeneralAlgorithmValue
    {
        public SimpleSequenceAlgorithmValue(int sequenceIndex)
        {
            SequenceIndex = sequenceIndex;
        }

        public int SequenceIndex { get; private set;}
    }

    public class SimpleSequenceAlgorithm : IGeneralAlgorithm
    {
        protected SimpleSequenceAlgorithmConfig _config;
        protected int _sequenceIndex;

        public IGeneralAlgorithm Initialize(IGeneralAlgorithmConfig config)
        {
            _config = config as SimpleSequenceAlgorithmConfig;
            return this;
        }

        public bool IsDone()
        {
            // A missing or wrongly typed config counts as done, so a task using this algorithm
            // ends before any trial.
            return (_config == null) || (_sequenceIndex >= _config.SequenceLength);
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
