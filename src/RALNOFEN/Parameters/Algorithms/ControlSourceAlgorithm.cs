using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using RALNOFEN.Scripting;

namespace RALNOFEN.Parameters.Algorithms
{
    /// <summary>
    /// Base of the algorithms: one control source that sets every template registered to it to the
    /// algorithm's current step. A higher step moves the parameters further from their base values
    /// (by the parameters' own step rules), which is how the harder direction is set up.
    /// </summary>
    public abstract class ControlSourceAlgorithm : CommonPropertyGroup, IAlgorithm, IControlSource
    {
        private readonly List<ControlledParameterTemplate> templates = new List<ControlledParameterTemplate>();

        /// <summary>The step the linked parameters are at.</summary>
        protected int CurrentStep { get; private set; }

        public abstract bool IsDone();

        public virtual ControlledParameterTemplate BuildTemplate(IControlled controlledParameter)
        {
            return new StepTemplate(controlledParameter);
        }

        /// <summary>The (possibly fractional) step the run estimates as its result.</summary>
        protected abstract double GetThresholdStep();

        /// <summary>Drops the links of a former run and starts at step 0.</summary>
        protected void ResetLinks()
        {
            templates.Clear();
            CurrentStep = 0;
        }

        protected bool CouldStepTo(int stepNumber)
        {
            return templates.All(x => x.CouldStepTo(stepNumber));
        }

        /// <summary>
        /// Moves to the target step, or, when a linked parameter can't take it, as far toward it as all can go.
        /// Returns the step reached.
        /// </summary>
        protected int MoveTo(int targetStep)
        {
            int direction = targetStep > CurrentStep ? 1 : -1;
            for (int step = targetStep; step != CurrentStep; step -= direction)
            {
                if (CouldStepTo(step))
                {
                    foreach (ControlledParameterTemplate template in templates)
                    {
                        template.StepTo(step);
                    }

                    CurrentStep = step;
                    break;
                }
            }

            return CurrentStep;
        }

        int IControlSource.GetSourceCount()
        {
            return 1;
        }

        string IControlSource.GetSourcePathDisplayName(int index)
        {
            PropertyChoiceTitleAttribute title = GetType().GetCustomAttribute<PropertyChoiceTitleAttribute>();
            return title != null ? title.title : GetType().Name;
        }

        void IControlSource.RegisterControlledParameters(IEnumerable<ControlledParameterTemplate> controlledParameters)
        {
            foreach (ControlledParameterTemplate template in controlledParameters)
            {
                if (templates.Contains(template))
                {
                    continue;
                }

                templates.Add(template);
                if (template.CouldStepTo(CurrentStep))
                {
                    template.StepTo(CurrentStep);
                }
            }
        }

        void IControlSource.CleanupLinks()
        {
            templates.Clear();
        }

        void IControlSource.PopulateScriptContext(GlobalRuntimeContext scriptContext)
        {
            double thresholdStep = GetThresholdStep();
            foreach (ControlledParameterTemplate template in templates)
            {
                template.FinalizeParameters(thresholdStep);
                template.PopulateScriptContextOutputs(scriptContext);
            }
        }

        /// <summary>
        /// Spearman-Kärber estimate, in steps, of where the chance-corrected proportion correct crosses one half,
        /// from the proportions correct at steps 0, stepSize, 2 * stepSize, ... (in that order).
        /// </summary>
        protected static double SpearmanKarberStep(IEnumerable<double> proportionsCorrect, double guessRate, int stepSize)
        {
            double sum = 0.0;
            foreach (double proportion in proportionsCorrect)
            {
                double corrected = guessRate < 1.0 ? (proportion - guessRate) / (1.0 - guessRate) : proportion;
                sum += System.Math.Max(0.0, System.Math.Min(1.0, corrected));
            }

            return stepSize * (sum - 0.5);
        }
    }
}
