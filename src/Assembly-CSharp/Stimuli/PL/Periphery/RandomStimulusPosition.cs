namespace Stimuli.PL.Periphery
{
    using RALNOFEN.Parameters;

    [PropertyChoiceTitle("Random")]
    [PropertyChoiceInfo("Randomly placed stimuli among the available positions")]
    public class RandomStimulusPosition : RandomizingStimulusPropertyGroup, IStimulusPosition
    {
        #region public methods
        /// <summary>
        /// Draws a slot from Randomizer. ControlledStimulusPosition clamps to upperBound - 1 to
        /// match, treating upperBound as exclusive.
        /// </summary>
        public int GetPosition(int lowerBound, int upperBound)
        {
            return Randomizer.Next(lowerBound, upperBound);
        }
        #endregion // public methods
    }

    [PropertyChoiceInfo("Explicitly placed stimuli, counter-clockwise from the first, with -1 corresponding to foveal (when enabled)")]
    [IntFieldDisplay(nameof(BaseValue), "Base Value", 0, -1, 1000, "")]
    [IntFieldDisplay(nameof(Min), "Minimum", -1, -1, 1000, "")]
    [IntFieldDisplay(nameof(Max), "Maximum", 7, -1, 1000, "")]
    [IntFieldDisplay(nameof(BaseStepSize), "Step Size", 1, 0, 1000, "")]
    public class ControlledStimulusPosition : ControlledSimpleIntProperty, IStimulusPosition
    {
        #region public methods
        public int GetPosition(int lowerBound, int upperBound)
        {
            // to ensure consistency with random stimulus position that respects
            // the upper bound, such that the control and algorithm never overstep
            // the total number of slots in the task
            return RALNOFEN.Mathematics.GeneralMath.Clamp(GetValue(), lowerBound, upperBound - 1);
        }
        #endregion // public methods
    }
}
