/*
 * Builds the editor widgets for a controlled stage, using the shared spawning helpers of
 * StimulusView. VisualizeTask shows the stage's own property group. VisualizeAlgorithm shows one
 * container for the stage's algorithm, then one container per parameter template. Before the
 * template containers are made, it gathers every control source of the stage into two matching
 * lists, so each template can offer the same choices.
 */
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.View;
using UnityEngine;

namespace Stimuli
{
    public class ControlledStimulusView : StimulusView
    {
        /// <summary>
        /// SetupMethods is the type handed to the base view as its fallback class of setup methods.
        /// </summary>
        protected override System.Type FallbackSetupMethodsClass { get; } = typeof(SetupMethods);

        public void VisualizeTask(ControlledStageInfo stageInfo, Transform parentTransform)
        {
            // The partial property group is built before VisualizePropertyGroup runs, and the
            // widgets themselves are spawned only inside the callback it receives.
            stageInfo.BuildPartialPropertyGroup();
            VisualizePropertyGroup(stageInfo, parentTransform, () =>
            {
                SpawnPropertyWidgets(stageInfo, parentTransform);
            });
        }

        public void VisualizeAlgorithm(ControlledStageInfo stageInfo, Transform parentTransform)
        {
            RALNOFEN.Parameters.Algorithms.IAlgorithm algorithm = stageInfo.GetAlgorithm();
            var container = SpawnPropertyGroupContainer();
            container.transform.SetParent(parentTransform, false);
            container.label.text = algorithm.GetSelectionTitle();
            container.options.gameObject.SetActive(value: false);
            // The option controls of the algorithm container are hidden, and its widgets are
            // spawned with AlwaysRender under the container's property frame.
            SpawnPropertyWidgets(algorithm, container.propertyFrame.transform, container.titleBox, SpawningBehavior.AlwaysRender);

            // contentList and getValueList run in parallel, and index 0 is the "Unassigned" entry
            // paired with ("", 0). For example, one control with two sources and another with one
            // give four entries in each list, and entry 3 maps to (second control's group path,
            // 0). The same two lists are passed to every template.
            var contentList = new System.Collections.Generic.List<string> { "Unassigned" };
            var getValueList = new System.Collections.Generic.List<(string, int)> { ("", 0) };
            foreach (var control in stageInfo.GetAll<RALNOFEN.Parameters.IControlSource>())
                for (int i = 0; i < control.GetSourceCount(); i++)
                { 
                    contentList.Add(control.GetSourcePathDisplayName(i));
                    getValueList.Add((control.GetGroupPath(true), i));
                }
            foreach (var template in stageInfo.GetTemplates())
            {
                container = SpawnPropertyGroupContainer();
                container.transform.SetParent(parentTransform, false);
                container.label.text = template.GetAdaptiveTemplateTitle();
                container.options.gameObject.SetActive(value: false);
                SpawnParameterTemplateWidgets(template, contentList, getValueList, container);
            }
        }
    }
}
