/*
 * Describes one PL assessment: its name, description, task configuration, testing features, stage
 * precursor, and one parameter template per controlled parameter found in the property tree.
 * Templates are built by the task configuration's algorithm and kept in step with the tree by
 * GetTemplates, which Serialize, InitializeAssessment and the view run first. InitializeAssessment
 * either links templates to controllers or pins them at step 0, then starts the
 * task-initialization phase. PrepareTrial starts the every-cycle phase, and PopulateOutputs and
 * Cleanup report thresholds and release controller links. PLStimulusView builds the editor panels
 * for the task settings and for the algorithm with its templates.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using LightJson;
using RALNOFEN.Scripting;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Exceptions;
using RALNOFEN.Parameters.View;
using RALNOFEN.Mathematics;

namespace Stimuli.PL
{
    [PropertyGroupTitle("PL Assessment")]
    [PropertyChoiceTitle("Custom")]
    [StringFieldDisplay("Name", "Assessment Name")]
    [MultiLineStringFieldDisplay("Description", "Assessment Description")]
    [TaskGroupTerminator]
    public class PLAssessmentInfo : IPropertyGroup
    {

        //Info
        [DisplayInputField("Name")]
        public string Name { get; set; }
        public string filePath;

        [DisplayInputField("Description")]
        public string Description { get; set; }
        /// <summary>
        /// The chosen task configuration also supplies the algorithm that builds templates, so it
        /// must be set before templates are built or deserialized.
        /// </summary>
        [AppendSelection(typeof(ABTask.ABTask), typeof(YesNoTask.YesNoTask), typeof(Periphery.PeripheryTask), typeof(TL.TLTask), typeof(LandoltC.LandoltCTask))]
        public IPLTaskConfiguration PLTaskConfiguration { get; set; }
        [AppendSelection(typeof(PLTestingFeatures))]
        public IPLTestingFeatures PLTestingFeatures { get; set; }

        [AppendSelection(typeof(NoStagePrecursor), typeof(BooleanConditionalStagePrecursor), typeof(ScriptConditionalStagePrecursor))]
        [OverrideDefaultOrdering(2000)]
        [KeySearchTerminator]
        public IStagePrecursor StagePrecursor { get; set; }

        /// <summary>
        /// Delegates to the task configuration, so reading it before PLTaskConfiguration is set
        /// throws a NullReferenceException.
        /// </summary>
        public PLTaskType TaskType { get { return PLTaskConfiguration.GetTaskType(); } }

        //Templates
        [PropertyGroupList("Templates", false)]
        private List<ControlledParameterTemplate> Templates { get; set; } = new List<ControlledParameterTemplate>();

        //Misc
        private Random Randomizer { get; } = new Random(CustomRandom.Next());
        IPropertyGroup _parentPropertyGroup;

        public PLAssessmentInfo() { }
        //Deserialization constructor.
        public PLAssessmentInfo(JsonObject data)
        {
            Deserialize(data);
        }

        public void InitiatePhase(GenerationPhase phase)
        {
            // Passes the phase to every StimulusPropertyGroup that GetAll finds under this object.
            foreach (var param in this.GetAll<StimulusPropertyGroup>())
                param.InitiatePhase(phase);
        }

        /// <summary>
        /// Copies by round-tripping through Serialize and the JSON constructor. Only what Serialize
        /// writes reaches the new instance, and its templates are rebuilt by the algorithm.
        /// </summary>
        public PLAssessmentInfo Clone() { return new PLAssessmentInfo(Serialize()); }

        public JsonObject GetLoggedParameters()
        {
            // Produces {"Target": [...]} with one Title/Path/Value object per IControlled. Value
            // is taken from GetValueString, not a raw number.
            var leveledParameters = this.GetAll<IControlled>()
                .Select(x =>
                {
                    var jsonObject = new JsonObject();
                    jsonObject.Add("Title", x.GetGroupAttribute().title);
                    jsonObject.Add("Path", x.GetGroupPath());
                    jsonObject.Add("Value", x.GetValueString());
                    return new JsonValue(jsonObject);
                });
            var loggedParameters = new JsonObject();
            loggedParameters.Add("Target", new JsonArray(leveledParameters.ToArray()));
            return loggedParameters;
        }
        public void InitializeScripts(GlobalRuntimeContext globalContext)
        {
            // OrderBy sorts by ascending InitPriority and is stable, so groups with equal priority
            // initialize in the order GetAll returns them.
            var initializedPropertyGroups = this.GetAll<IBescriptedPropertyGroup>().OrderBy(x => x.InitPriority);
            foreach (var propertyGroup in initializedPropertyGroups)
                propertyGroup.Initialize(globalContext);
        }
        public void InitializeAssessment()
        {
            //Recache
            GetTemplates().ToArray();

            // GetTemplates is lazy, so the ToArray above forces it to drop stale templates and
            // build missing ones. Controllers are keyed by group path; a duplicate path makes
            // Dictionary.Add throw.
            var controllers = new Dictionary<string, IControlSource>();
            foreach (var controller in this.GetAll<IControlSource>())
                controllers.Add(controller.GetGroupPath(), controller);

            //Setup templates
            foreach (var template in Templates)
                template.Initialize();

            //Partition templates into controlled or independent
            var templateGroups = Templates.GroupBy(x => x.Controller);
            // Null and empty Controller keys form separate groups, but both are treated as
            // unlinked.
            foreach (var templateGroup in templateGroups)
            {
                if (string.IsNullOrEmpty(templateGroup.Key))
                {
                    // Unlinked templates are pinned to step 0. An exception naming the parameter
                    // path is thrown if step 0 is not reachable.
                    foreach (var template in templateGroup)
                    {
                        //Do not allow non-controlled parameters to be stepped - ensure that the default value is a valid step
                        if (!template.CouldStepTo(0))
                            throw new ParameterizedCompositionException("Non-linked Template linked unable to be set to step 0", template.controlledParameter.GetGroupPath());
                        template.StepTo(0);
                    }
                }
                else
                {
                    if (controllers.ContainsKey(templateGroup.Key))
                    {
                        controllers[templateGroup.Key].RegisterControlledParameters(templateGroup);
                    }
                    else
                    {
                        // Reports the path of the first template in the group, since all of them
                        // share the missing controller key.
                        throw new ParameterizedCompositionException("Template linked to non-existing controller: " + templateGroup.Key,
                            templateGroup.First().controlledParameter.GetGroupPath());
                    }
                }
            }

            //Setup randomizers
            this.InitializeRandomizers(() => Randomizer);

            // Comes after InitializeRandomizers has been handed this instance's Random, which is
            // seeded from CustomRandom.Next() when the object is created.
            InitiatePhase(GenerationPhase.TaskInitialization);
        }
        public void PrepareTrial()
        {
            InitiatePhase(GenerationPhase.EveryTaskCycle);
        }
        public void Cleanup()
        {
            foreach (var controller in this.GetAll<IControlSource>())
                controller.CleanupLinks();
        }
        public JsonArray PopulateOutputs(GlobalRuntimeContext scriptContext)
        {
            // Controllers write their outputs first. Unlinked templates, which no controller owns,
            // are then finalized at step 0 so they also report values.
            foreach (var controller in this.GetAll<IControlSource>())
                controller.PopulateScriptContext(scriptContext);

            //Force independent parameters to sample their values
            foreach (var template in Templates.Where(x => String.IsNullOrEmpty(x.Controller)))
            {
                template.FinalizeParameters(0);
                template.PopulateScriptContextOutputs(scriptContext);
            }

            // Every template, linked or not, gets a Parameter/Threshold entry in list order.
            var thresholds = new JsonArray();
            foreach (var template in Templates)
            {
                var jsonObject = new JsonObject();
                jsonObject.Add("Parameter", template.GetSelectionTitle());
                jsonObject.Add("Threshold", template.GetThresholdEstimate());
                thresholds.Add(jsonObject);
            }
            return thresholds;
        }
        public IEnumerable<string> GetControlledParameterLines()
        {
            return this.GetAll<IControlled>().Select(GetParameterLabel);
        }
        private static string GetParameterLabel(IControlled controlled)
        {
            // Prefixes the parent list item's title when there is one. Parent "Target 1", title
            // "Contrast" and value "0.5" give "Target 1 - Contrast: 0.5"; with no parent title the
            // result is "Contrast: 0.5".
            var parentListItemTitle = controlled.GetParentListItemTitle();
            if (!string.IsNullOrEmpty(parentListItemTitle))
                return parentListItemTitle + " - " + controlled.GetGroupAttribute().title + ": " + controlled.GetValueString();
            return controlled.GetGroupAttribute().title + ": " + controlled.GetValueString();
        }
        public string GetControlledParameterDisplay()
        {
            return string.Join("\n", GetControlledParameterLines());
        }
        public IEnumerable<ControlledParameterTemplate> GetTemplates()
        {
            // Searches from the root of the property tree, not just this object, so controlled
            // parameters anywhere in the tree get templates. Templates whose parameter is gone are
            // removed first.
            var controlledParams = this.GetRoot().GetAll<IControlled>().ToArray();
            Templates.RemoveAll(x => !controlledParams.Contains(x.controlledParameter));

            // As an iterator, none of this runs until the caller enumerates, and stopping early
            // leaves later parameters without templates. Existing templates keep their list
            // position; new ones are appended.
            foreach (var controlledParam in controlledParams)
            {
                // Matching is by reference, so a different parameter object gets a new template
                // even if its path is the same.
                var template = Templates.Where(x => ReferenceEquals(x.controlledParameter, controlledParam)).FirstOrDefault();
                if (template == null)
                {
                    template = PLTaskConfiguration.GetAlgorithm().BuildTemplate(controlledParam);
                    Templates.Add(template);
                    //These two lines are outside of the template's constructor as the constuctor must be called within each derived template not this template type.
                    template.SetParent(this);
                    template.InitializeProperties();
                    template.BuildPartialPropertyGroup();
                }

                if (template != null)
                    yield return template;
            }
        }
        IPropertyGroup IPropertyGroup.GetParent() { return _parentPropertyGroup; }
        void IPropertyGroup.SetParent(IPropertyGroup parent) { _parentPropertyGroup = parent; }

        //Serialization.
        public void Deserialize(JsonObject data)
        {
            // Runs before templates are rebuilt, because building them needs PLTaskConfiguration
            // and the controlled parameters that this call restores.
            this.Internal_Deserialize(data); //Empty template list

            // Earlier templates are discarded even when the JSON has none; GetTemplates creates
            // fresh ones later.
            Templates.Clear();
            if (data.ContainsKey("Templates"))
                if (data["Templates"].AsJsonArray.Count > 0)
                {
                    var parameters = new Dictionary<string, IControlled>();
                    foreach (var control in this.GetRoot().GetAll<IControlled>())
                        parameters.Add(control.GetGroupPath(), control);

                    foreach (var templateData in data["Templates"].AsJsonArray)
                    {
                        var template = (JsonObject)templateData;
                        // Entries whose path no longer matches a controlled parameter are dropped
                        // silently.
                        if (parameters.ContainsKey(template["Path"]))
                        {
                            var newTemplate = PLTaskConfiguration.GetAlgorithm().BuildTemplate(parameters[template["Path"]]);
                            newTemplate.SetParent(this);

                            Templates.Add(newTemplate);
                            newTemplate.InitializeProperties();

                            newTemplate.DeserializeTemplate(template);
                            // Removing the path means a second entry for the same parameter is
                            // skipped, keeping one template per parameter.
                            parameters.Remove(template["Path"]);
                        }
                    }
                }
        }

        public JsonObject Serialize()
        {
            var jsonData = this.Internal_GetSerializedData();
            var templateList = new JsonArray();
            // Running GetTemplates here removes stale templates and adds missing ones, so the
            // saved list covers exactly the current controlled parameters.
            GetTemplates().ToArray(); //Ensure that templates are order as is expected.
            foreach (IPropertyGroup template in Templates)
                templateList.Add(template.Serialize());
            jsonData.Add("Templates", templateList);
            return jsonData;
        }
    }

    public class PLStimulusView : StimulusView
    {
        protected override Type FallbackSetupMethodsClass { get; } = typeof(SetupMethods);

        public void VisualizeTask(PLAssessmentInfo taskInfo, UnityEngine.Transform parentTransform)
        {
            taskInfo.BuildPartialPropertyGroup();

            // The header panel, at least 60 units tall, shows only the Name field, which is
            // located by reflection on the property name.
            var headerContainer = widgetFactory.GetContainerWidget(WidgetFactory.PANEL_CONTAINER, 2, parentTransform.gameObject);
            var layoutElement = headerContainer.AddComponent<UnityEngine.UI.LayoutElement>();
            layoutElement.minHeight = 60f;
            SpawnPropertyWidget(taskInfo, taskInfo.GetType().GetProperty("Name"), headerContainer);

            var propertyContainer = SpawnPropertyGroupContainer();
            propertyContainer.transform.SetParent(parentTransform, false);
            propertyContainer.label.text = "Task Description";
            propertyContainer.options.gameObject.SetActive(false);

            var propertyWidget = widgetFactory.GetContainerWidget(WidgetFactory.PANEL_CONTAINER, 1, propertyContainer.propertyFrame);
            layoutElement = propertyWidget.AddComponent<UnityEngine.UI.LayoutElement>();
            layoutElement.minHeight = 300f;
            // The callback writes each edit straight back to taskInfo.Description.
            widgetFactory.CreateLargeInputFieldWidget(propertyWidget, taskInfo.Description, (string input) => taskInfo.Description = input);

            // Task configuration and testing features are shown with their full selection lists,
            // so the user can switch between the offered choices.
            SpawnPropertyGroup(taskInfo.PLTaskConfiguration, taskInfo.GetType().GetProperty("PLTaskConfiguration"), taskInfo, parentTransform, SpawningBehavior.FullSelection);
            SpawnPropertyGroup(taskInfo.PLTestingFeatures, taskInfo.GetType().GetProperty("PLTestingFeatures"), taskInfo, parentTransform, SpawningBehavior.FullSelection);
        }

        public void VisualizeAlgorithm(PLAssessmentInfo assessmentInfo, UnityEngine.Transform parentTransform)
        {
            //Algorithm
            var group = SpawnPropertyGroupContainer();
            var algorithm = assessmentInfo.PLTaskConfiguration.GetAlgorithm();
            group.transform.SetParent(parentTransform, false);
            group.label.text = algorithm.GetSelectionTitle();
            group.options.gameObject.SetActive(false);
            SpawnPropertyWidgets(algorithm, group.propertyFrame.transform, group.titleBox, SpawningBehavior.HideSelection);

            // options and parameterPathIndices are parallel lists. Index 0 is "Unassigned" with an
            // empty path, which matches the empty Controller that InitializeAssessment treats as
            // unlinked. Each control source adds one entry per source index, so a source with 2
            // sources yields paths ("",0), (p,0) and (p,1).
            var options = new List<string>(new[] { "Unassigned" });
            var parameterPathIndices = new List<(string, int)>(new[] { ("", 0) });
            foreach (var controlSource in assessmentInfo.GetAll<IControlSource>())
                for (int i = 0; i < controlSource.GetSourceCount(); i++)
                {
                    options.Add(controlSource.GetSourcePathDisplayName(i));
                    parameterPathIndices.Add((controlSource.GetGroupPath(), i));
                }

            //Templates
            foreach (var template in assessmentInfo.GetTemplates())
            {
                // GetTemplates has synced the list, so each current controlled parameter gets its
                // own panel titled by its template.
                group = SpawnPropertyGroupContainer();
                group.transform.SetParent(parentTransform, false);
                group.label.text = template.GetAdaptiveTemplateTitle();
                group.options.gameObject.SetActive(false);
                SpawnParameterTemplateWidgets(template, options, parameterPathIndices, group);
            }
        }
    }
}
