/*
 * Declares enums for cue type (single or divided) and response type (number pad or multiple
 * choice), each ending with a MAX entry.
 */
using System;
using UnityEngine;
using GeneralTask.Algorithm;

namespace PasatPlusTraining
{
	public class PasatPlusTrainingProperties
    {
        public enum CueType
        {
            Single,
            Divided,
            MAX,
        }

        public enum ResponseType
        {
            NumPad,
            MultipleChoice,
            MAX
        }
    }
}
