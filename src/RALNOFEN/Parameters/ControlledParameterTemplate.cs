using LightJson;

namespace RALNOFEN.Parameters
{
    /// <summary>
    /// Links one controlled parameter to the control source (algorithm) that steps it.
    /// Each algorithm builds its own template type (IAlgorithm.BuildTemplate); this base keeps the link
    /// (Controller: the source group's path, empty when no source drives the parameter; ControllerParameter:
    /// the source's index), moves the parameter by steps and keeps the final (threshold) value.
    /// </summary>
    [StringFieldDisplay("Controller", "Controller", "")]
    [IntFieldDisplay("ControllerParameter", "Controller Parameter", 0, 0, 1000)]
    [StringFieldDisplay("Threshold", "Threshold Output", "")]
    public abstract class ControlledParameterTemplate : CommonPropertyGroup
    {
        public readonly IControlled controlledParameter;

        [DisplayInputField("Controller")]
        public string Controller { get; set; }

        [DisplayInputField("ControllerParameter")]
        public int ControllerParameter { get; set; }

        [OutputField("Threshold")]
        public double Threshold { get; private set; }

        [DisplayOutputFieldKey("Threshold")]
        public string ThresholdKey { get; set; }

        /// <summary>The step the parameter was last set to.</summary>
        public int CurrentStep { get; private set; }

        protected ControlledParameterTemplate(IControlled controlledParameter)
        {
            this.controlledParameter = controlledParameter;
        }

        /// <summary>Resets the link before a run: the parameter goes back to its base value (step 0).</summary>
        public virtual void Initialize()
        {
            CurrentStep = 0;
            Threshold = controlledParameter.GetValueAtStep(0);
            if (controlledParameter.CouldStepTo(0))
            {
                controlledParameter.StepTo(0);
            }
        }

        public virtual bool CouldStepTo(int stepNumber)
        {
            return controlledParameter.CouldStepTo(stepNumber);
        }

        /// <summary>Sets the parameter to its value at the step; false (and no change) when the step is out of bounds.</summary>
        public virtual bool StepTo(int stepNumber)
        {
            if (!CouldStepTo(stepNumber))
            {
                return false;
            }

            controlledParameter.StepTo(stepNumber);
            CurrentStep = stepNumber;
            return true;
        }

        /// <summary>
        /// Fixes the parameter at the source's final (possibly fractional) step estimate and keeps its value
        /// as the threshold.
        /// </summary>
        public virtual void FinalizeParameters(double thresholdStepValue)
        {
            Threshold = controlledParameter.GetValueAtStep(thresholdStepValue);
            if (controlledParameter.CouldStepTo(thresholdStepValue))
            {
                controlledParameter.StepTo(thresholdStepValue);
            }
        }

        public double GetThresholdEstimate()
        {
            return Threshold;
        }

        /// <summary>The controlled parameter's label: its list item's title (if in a list), then its group title.</summary>
        public string GetSelectionTitle()
        {
            string title = controlledParameter.GetGroupAttribute().title;
            string parentListItemTitle = controlledParameter.GetParentListItemTitle();
            if (!string.IsNullOrEmpty(parentListItemTitle))
            {
                return parentListItemTitle + " - " + title;
            }

            return title;
        }

        public string GetAdaptiveTemplateTitle()
        {
            return "Adaptive " + GetSelectionTitle();
        }

        /// <summary>Adds the controlled parameter's path, by which the stage finds it again on load.</summary>
        public override JsonObject Serialize()
        {
            JsonObject data = base.Serialize();
            data["Path"] = controlledParameter.GetGroupPath(true);
            return data;
        }
    }
}
