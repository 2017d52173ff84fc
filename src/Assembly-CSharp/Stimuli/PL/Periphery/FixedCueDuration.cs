/*
 * Provides three ICueDuration variants whose values are entered in milliseconds and returned in
 * seconds by GetDuration. The first is a stored value, the second a value from the
 * RandomizingDoubleProperty base, and the third a value from the ControlledSimpleDoubleProperty
 * base. Callers see only ICueDuration, so any slot typed with it can hold any of the three without
 * other changes.
 */
namespace Stimuli.PL.Periphery
{
    using RALNOFEN.Parameters;

    [DoubleFieldDisplay(nameof(Value), "Duration", 48, 0, 10000, "ms")]
    public class FixedCueDuration : SimpleValueStore<double>, ICueDuration
    {
        #region public methods
        double ICueDuration.GetDuration()
        {
            // Scales the millisecond field to seconds. For example, 48 ms gives 0.048.
            return 0.001 * Value;
        }
        #endregion // public methods
    }

    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", 2, "GenFreq23")]
    [DoubleFieldDisplay(nameof(LowerBound), "Duration Lower Bound", 16, 0, 10000, "ms")]
    [DoubleFieldDisplay(nameof(UpperBound), "Duration Upper Bound", 80, 0, 10000, "ms")]
    [DoubleFieldDisplay(nameof(CentralValue), "Duration Central Value", 48, 0, 10000, "ms")]
    [DoubleFieldDisplay(nameof(RovingRadius), "Duration Roving Radius", 32, 0, 10000, "ms")]
    [DoubleFieldDisplay(nameof(RovingRadialFactor), "Duration Roving Radial Factor", 2, 1, 100000, "")]
    public class RovingCueDuration : RandomizingDoubleProperty, ICueDuration
    {
        #region public methods
        double ICueDuration.GetDuration()
        {
            // DoubleValue comes from the base class. The bounds, central value and radius above
            // are entered in milliseconds, so the same 0.001 scaling turns the result into
            // seconds.
            return 0.001 * DoubleValue;
        }
        #endregion // public methods
    }

    [DoubleFieldDisplay(nameof(BaseValue), "Base Duration", 48, 0, 10000, "ms")]
    [DoubleFieldDisplay(nameof(ConvergenceValue), "Convergence Duration", 0, 0, 10000, "ms")]
    [DoubleFieldDisplay(nameof(Min), "Minimum Duration", 0, 0, 10000, "ms")]
    [DoubleFieldDisplay(nameof(Max), "Maximum Duration", 1000, 0, 10000, "ms")]
    [DoubleFieldDisplay(nameof(BaseMajorFactor), "Base Major Factor", 2, 1, 100000, "")]
    [DoubleFieldDisplay(nameof(StepsToMajorFactor), "Steps To Major Factor", 10, 1, 10000, "")]
    [DoubleFieldDisplay(nameof(BaseStepSize), "Base Step Size", 16, 0, 10000, "ms")]
    public class ControlledCueDuration : ControlledSimpleDoubleProperty, ICueDuration
    {
        #region public methods
        double ICueDuration.GetDuration()
        {
            // GetValue is called on every read, so the duration reflects the controlled value's
            // state at the moment of the call. For example, a current value of 16 gives 0.016.
            return 0.001 * GetValue();
        }
        #endregion // public methods
    }
}
