namespace RALNOFEN.Parameters.Algorithms
{
    /// <summary>
    /// The algorithm of a controlled stage: it decides, trial by trial, the step of the controlled
    /// parameters linked to it, and when the stage is done.
    /// </summary>
    [PropertyGroupTitle("Algorithm", "Algorithm")]
    [PropertyGroupInfo("The algorithm that sets the controlled parameters and ends the task.")]
    public interface IAlgorithm : IPropertyGroup
    {
        bool IsDone();

        /// <summary>Builds the template that links a controlled parameter to this kind of algorithm.</summary>
        ControlledParameterTemplate BuildTemplate(IControlled controlledParameter);
    }
}
