using System;
using System.Globalization;

namespace RALNOFEN.Parameters
{
    /// <summary>
    /// A double parameter that an algorithm controls by steps. Step 0 is BaseValue; each step moves the value
    /// towards ConvergenceValue by a step size that starts at BaseStepSize and shrinks by BaseMajorFactor every
    /// StepsToMajorFactor steps (a factor of 1 gives even steps). Negative steps move away from ConvergenceValue
    /// with growing steps. A step is valid while its value lies within [Min, Max] and does not pass ConvergenceValue.
    /// </summary>
    public abstract class ControlledSimpleDoubleProperty : StimulusPropertyGroup, IControlled
    {
        private double currentValue;
        private bool stepped;

        [DisplayInputField("BaseValue")]
        public double BaseValue { get; set; }

        [DisplayInputField("ConvergenceValue")]
        public double ConvergenceValue { get; set; }

        [DisplayInputField("Min")]
        public double Min { get; set; }

        [DisplayInputField("Max")]
        public double Max { get; set; }

        [DisplayInputField("BaseMajorFactor")]
        public double BaseMajorFactor { get; set; } = 1.0;

        [DisplayInputField("StepsToMajorFactor")]
        public double StepsToMajorFactor { get; set; } = 1.0;

        [DisplayInputField("BaseStepSize")]
        public double BaseStepSize { get; set; }

        /// <summary>The current value: the value of the last step set, else BaseValue.</summary>
        public double GetValue()
        {
            return stepped ? currentValue : BaseValue;
        }

        public double GetValueAtStep(double stepNumber)
        {
            double direction = ConvergenceValue >= BaseValue ? 1.0 : -1.0;
            double ratio = 1.0;
            if (BaseMajorFactor > 0.0 && StepsToMajorFactor > 0.0)
            {
                ratio = Math.Pow(BaseMajorFactor, -1.0 / StepsToMajorFactor);
            }

            // Sum of the steps' sizes, BaseStepSize * ratio^k for k in [0, stepNumber)
            double distance = Math.Abs(ratio - 1.0) < 1e-12 ?
                BaseStepSize * stepNumber :
                BaseStepSize * (1.0 - Math.Pow(ratio, stepNumber)) / (1.0 - ratio);

            return BaseValue + direction * distance;
        }

        public bool CouldStepTo(double stepNumber)
        {
            double value = GetValueAtStep(stepNumber);
            if (double.IsNaN(value) || value < Min || value > Max)
            {
                return false;
            }

            if (stepNumber > 0.0)
            {
                bool passesConvergence = ConvergenceValue >= BaseValue ?
                    value > ConvergenceValue :
                    value < ConvergenceValue;
                if (passesConvergence)
                {
                    return false;
                }
            }

            return true;
        }

        public void StepTo(double stepNumber)
        {
            currentValue = Math.Max(Min, Math.Min(Max, GetValueAtStep(stepNumber)));
            stepped = true;
        }

        public string GetValueString()
        {
            return GetValue().ToString("0.####", CultureInfo.InvariantCulture);
        }
    }
}
