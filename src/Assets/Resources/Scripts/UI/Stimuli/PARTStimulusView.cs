using System;
using System.Collections.Generic;
using System.Linq;
using RALNOFEN.Artemis.Stimuli;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.View;
using UnityEngine;
using UnityEngine.UI;

namespace Stimuli
{
    /// <summary>
    /// The view of the assessment editor and of the battery editor's new-stage panel: it spawns the widgets of an
    /// assessment's task, stimuli, transforms and algorithm, and of a battery stage chosen by type.
    /// </summary>
    public class PARTStimulusView : StimulusView
    {
        protected override Type FallbackSetupMethodsClass { get; } = typeof(SetupMethods);

        /// <summary>
        /// Fills the type dropdown with the stage types the battery editor offers and shows the chosen stage's widgets;
        /// choosing another type puts a new stage of that type in. An edited stage keeps its type.
        /// </summary>
        public void VisualizeBatteryStage(CreateNewBatteryStageInfo stageInfo, Dropdown typeDropdown, bool editing, Transform parentTransform)
        {
            GroupMember member = PropertyGroupSchema.GetMembers(typeof(CreateNewBatteryStageInfo))
                .First(x => x.Property.Name == nameof(CreateNewBatteryStageInfo.Stage));
            List<Type> types = member.Types.ToList();
            if (stageInfo.Stage == null)
            {
                stageInfo.Stage = (BatteryStageInfo)Activator.CreateInstance(types[0]);
                stageInfo.Stage.InitializeProperties();
            }

            List<string> options = types.Select(x => PropertyGroupSchema.GetChoiceTitle(x)?.title ?? x.Name).ToList();
            int selected = Math.Max(0, types.IndexOf(stageInfo.Stage.GetType()));
            widgetFactory.SetupDropdown(typeDropdown, options, selected, index =>
            {
                stageInfo.Stage = (BatteryStageInfo)Activator.CreateInstance(types[index]);
                stageInfo.Stage.InitializeProperties();
                ShowStage(stageInfo.Stage, parentTransform);
            });
            typeDropdown.interactable = !editing;
            ShowStage(stageInfo.Stage, parentTransform);
        }

        private void ShowStage(BatteryStageInfo stage, Transform parentTransform)
        {
            VisualizePropertyGroup(stage, parentTransform, () => SpawnPropertyWidgets(stage, parentTransform));
        }

        public void VisualizeTask(AssessmentInfo assessment, Transform parentTransform)
        {
            VisualizePropertyGroup(assessment, parentTransform, () =>
            {
                SpawnPropertyWidget(assessment, assessment.GetType().GetProperty(nameof(AssessmentInfo.Name)), parentTransform.gameObject);
                SpawnPropertyGroup(assessment.TaskConfiguration, assessment.GetType().GetProperty(nameof(AssessmentInfo.TaskConfiguration)),
                    assessment, parentTransform, SpawningBehavior.FullSelection);
                SpawnPropertyGroup(assessment.TestingFeatures, assessment.GetType().GetProperty(nameof(AssessmentInfo.TestingFeatures)),
                    assessment, parentTransform, SpawningBehavior.FullSelection);
            });
        }

        public void VisualizeStimulus(StimulusCollection stimulusCollection, int index, Transform parentTransform)
        {
            IPropertyGroup stimulus = stimulusCollection.Stimuli[index];
            VisualizePropertyGroup(stimulus, parentTransform, () => SpawnPropertyWidgets(stimulus, parentTransform));
        }

        public void VisualizeTransforms(StimulusCollection stimulusCollection, Transform parentTransform)
        {
            VisualizePropertyGroup(stimulusCollection, parentTransform, () => SpawnPropertyWidgets(stimulusCollection, parentTransform));
        }

        /// <summary>The assessment's algorithm, then each controlled parameter's template and the source it is linked to.</summary>
        public void VisualizeAlgorithm(AssessmentInfo assessment, Transform parentTransform)
        {
            VisualizePropertyGroup(assessment, parentTransform, () =>
            {
                RALNOFEN.Parameters.Algorithms.IAlgorithm algorithm = assessment.TaskConfiguration.GetAlgorithm();
                PropertyGroupContainer container = SpawnPropertyGroupContainer();
                container.transform.SetParent(parentTransform, false);
                container.label.text = algorithm.GetSelectionTitle();
                container.options.gameObject.SetActive(false);
                SpawnPropertyWidgets(algorithm, container.propertyFrame.transform, container.titleBox, SpawningBehavior.AlwaysRender);

                // Each controlled parameter's template, with the control source that drives it, by the path that
                // InitializeAssessment looks the source up by.
                var options = new List<string> { "Unassigned" };
                var sourcePathIndices = new List<(string, int)> { ("", 0) };
                foreach (IControlSource controlSource in assessment.GetAll<IControlSource>())
                {
                    for (int i = 0; i < controlSource.GetSourceCount(); i++)
                    {
                        options.Add(controlSource.GetSourcePathDisplayName(i));
                        sourcePathIndices.Add((controlSource.GetGroupPath(), i));
                    }
                }
                foreach (ControlledParameterTemplate template in assessment.GetTemplates())
                {
                    PropertyGroupContainer templateContainer = SpawnPropertyGroupContainer();
                    templateContainer.transform.SetParent(parentTransform, false);
                    templateContainer.label.text = template.GetAdaptiveTemplateTitle();
                    templateContainer.options.gameObject.SetActive(false);
                    SpawnParameterTemplateWidgets(template, options, sourcePathIndices, templateContainer);
                }
            });
        }
    }
}
