namespace RALNOFEN.Parameters
{
    /// <summary>
    /// A parameter whose value an algorithm controls. The algorithm works in steps: step 0 is the
    /// parameter's base value, and each step moves the value as the parameter's own step rule says.
    /// A ControlledParameterTemplate links the parameter to its control source.
    /// </summary>
    public interface IControlled : IPropertyGroup
    {
        /// <summary>Whether the value at the (possibly fractional) step lies within the parameter's bounds.</summary>
        bool CouldStepTo(double stepNumber);

        /// <summary>Sets the parameter to its value at the step.</summary>
        void StepTo(double stepNumber);

        /// <summary>The parameter's value at the step, without changing it.</summary>
        double GetValueAtStep(double stepNumber);

        /// <summary>The current value, as logged.</summary>
        string GetValueString();
    }
}
