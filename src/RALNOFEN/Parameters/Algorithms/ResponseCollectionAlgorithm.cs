using System.Collections.Generic;

namespace RALNOFEN.Parameters.Algorithms
{
    /// <summary>
    /// Base of the algorithms that collect numeric responses; responses submitted once the run is done are
    /// ignored. The parameters linked to it end at the output step value.
    /// </summary>
    public abstract class ResponseCollectionAlgorithm : ControlSourceAlgorithm, IResponseCollectionAlgorithm
    {
        private readonly List<int> responses = new List<int>();

        protected IReadOnlyList<int> Responses => responses;

        public void Initialize()
        {
            responses.Clear();
            ResetLinks();
        }

        public void SubmitTrialResult(int response)
        {
            if (!IsDone())
            {
                responses.Add(response);
            }
        }

        /// <summary>Moves the linked parameters to the step a response is being chosen at.</summary>
        public StepStatus PresentStep(int stepNumber)
        {
            if (!CouldStepTo(stepNumber))
            {
                return StepStatus.OutOfBounds;
            }

            MoveTo(stepNumber);
            return StepStatus.Success;
        }

        public abstract double GetOutputStepValue();

        protected override double GetThresholdStep()
        {
            return GetOutputStepValue();
        }
    }
}
