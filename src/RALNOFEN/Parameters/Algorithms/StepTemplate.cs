namespace RALNOFEN.Parameters.Algorithms
{
    /// <summary>
    /// The template the algorithms build: the algorithm's step is the parameter's step.
    /// </summary>
    [PropertyChoiceTitle("Step Template", "StepTemplate")]
    public class StepTemplate : ControlledParameterTemplate
    {
        public StepTemplate(IControlled controlledParameter)
            : base(controlledParameter)
        {
        }
    }
}
