/*
 * Immutable value describing one trial's two cards: the problem type, the number on each side and
 * each side's stimulus size. All of them are fixed by the constructor, since the properties have
 * only getters.
 */
using UnityEngine;
using UnityEngine.UI;
using static NumericalStroop.NumericalStroopTask;

namespace NumericalStroop
{
    public struct CardPair
    {
        public ProblemType ProblemType { get; }
        public int LeftNum { get; }
        public int RightNum { get; }
        public StimulusSize LeftStimSize { get; }
        public StimulusSize RightStimSize { get; }

        public CardPair(ProblemType problemType, int leftNum, int rightNum, StimulusSize leftStimSize, StimulusSize rightStimSize)
        {
            this.ProblemType = problemType;
            this.LeftNum = leftNum;
            this.RightNum = rightNum;
            this.LeftStimSize = leftStimSize;
            this.RightStimSize = rightStimSize;
        }
    }
}
