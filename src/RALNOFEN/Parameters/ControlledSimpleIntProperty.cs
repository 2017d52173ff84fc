using System;
using System.Globalization;

namespace RALNOFEN.Parameters
{
    /// <summary>
    /// An integer parameter that an algorithm controls by steps: the value at step n is BaseValue + n * BaseStepSize,
    /// and a step is valid while its value lies within [Min, Max].
    /// </summary>
    public abstract class ControlledSimpleIntProperty : StimulusPropertyGroup, IControlled
    {
        private int currentValue;
        private bool stepped;

        [DisplayInputField("BaseValue")]
        public int BaseValue { get; set; }

        [DisplayInputField("Min")]
        public int Min { get; set; }

        [DisplayInputField("Max")]
        public int Max { get; set; }

        [DisplayInputField("BaseStepSize")]
        public int BaseStepSize { get; set; } = 1;

        /// <summary>The current value: the value of the last step set, else BaseValue.</summary>
        public int GetValue()
        {
            return stepped ? currentValue : BaseValue;
        }

        public double GetValueAtStep(double stepNumber)
        {
            return BaseValue + stepNumber * BaseStepSize;
        }

        public bool CouldStepTo(double stepNumber)
        {
            int value = (int)Math.Round(GetValueAtStep(stepNumber));
            return value >= Min && value <= Max;
        }

        public void StepTo(double stepNumber)
        {
            int value = (int)Math.Round(GetValueAtStep(stepNumber));
            currentValue = Math.Max(Min, Math.Min(Max, value));
            stepped = true;
        }

        public string GetValueString()
        {
            return GetValue().ToString(CultureInfo.InvariantCulture);
        }
    }
}
