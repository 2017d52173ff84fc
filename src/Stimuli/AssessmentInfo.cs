using System;
using System.Collections.Generic;
using System.Linq;
using LightJson;
using RALNOFEN.Artemis.Stimuli;
using RALNOFEN.Mathematics;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Exceptions;
using RALNOFEN.Scripting;
using Stimuli.DigitSequence;
using Stimuli.SpatialRelease;
using Stimuli.Tasks;

namespace Stimuli
{
    /// <summary>
    /// An auditory assessment: its name, the task that runs it (with the task's algorithm), the stimuli it plays,
    /// its testing options and the condition on which its stage runs. The templates link each controlled parameter
    /// of the tree to the control source (algorithm) that steps it. Saved and loaded as JSON
    /// (see <c>Serialization.AssessmentSerialization</c>).
    /// </summary>
    [PropertyGroupTitle("Assessment")]
    [PropertyChoiceTitle("Custom")]
    [StringFieldDisplay("Name", "Assessment Name")]
    [TaskGroupTerminator]
    public class AssessmentInfo : IPropertyGroup
    {
        [DisplayInputField("Name")]
        public string Name { get; set; }

        /// <summary>Where the shared assessment is saved.</summary>
        public string filePath;

        /// <summary>Whether the assessment is a downloaded standard one (saved apart, and not overwritten).</summary>
        public bool Standard { get; set; }

        [AppendSelection(typeof(DigitSequenceTask), typeof(QAAQTask), typeof(CRMGridTask), typeof(CRMPipesTask),
            typeof(SpaceRacePipesTask), typeof(REABXTask.REABXTask), typeof(DichoticSentencesTask), typeof(DialTask),
            typeof(YesNoTask), typeof(OpenIntervalTask), typeof(CustomSelectionTask))]
        public ITaskConfiguration TaskConfiguration { get; set; }

        [AppendSelection(typeof(StimulusCollection))]
        public StimulusCollection StimulusCollection { get; set; }

        [AppendSelection(typeof(TestingFeatures))]
        public ITestingFeatures TestingFeatures { get; set; }

        [AppendSelection(typeof(NoStagePrecursor), typeof(BooleanConditionalStagePrecursor), typeof(ScriptConditionalStagePrecursor))]
        [OverrideDefaultOrdering(2000)]
        [KeySearchTerminator]
        public IStagePrecursor StagePrecursor { get; set; }

        public TaskType TaskType => TaskConfiguration.GetTaskType();

        [PropertyGroupList("Templates", false)]
        private List<ControlledParameterTemplate> Templates { get; set; } = new List<ControlledParameterTemplate>();

        private Random Randomizer { get; } = new Random(CustomRandom.Next());

        private IPropertyGroup parentPropertyGroup;

        public AssessmentInfo()
        {
        }

        /// <summary>Loads a saved assessment; <paramref name="standard"/> tells whether it came from the standard ones.</summary>
        public AssessmentInfo(JsonObject data, bool standard)
        {
            Deserialize(data);
            Standard = standard;
        }

        IPropertyGroup IPropertyGroup.GetParent()
        {
            return parentPropertyGroup;
        }

        void IPropertyGroup.SetParent(IPropertyGroup parent)
        {
            parentPropertyGroup = parent;
        }

        /// <summary>An unparented copy, built from the saved form.</summary>
        public AssessmentInfo Clone()
        {
            return new AssessmentInfo(Serialize(), Standard) { filePath = filePath };
        }

        /// <summary>Runs the scripts of the tree (lowest priority first) with the battery's variables.</summary>
        public void InitializeScripts(GlobalRuntimeContext globalContext)
        {
            foreach (IBescriptedPropertyGroup propertyGroup in this.GetAll<IBescriptedPropertyGroup>().OrderBy(x => x.InitPriority).ToList())
            {
                propertyGroup.Initialize(globalContext);
            }
        }

        /// <summary>
        /// Prepares a run: links each template to its control source (a template without one holds its parameter at
        /// step 0), hands the randomized values the assessment's generator and draws the values of the task.
        /// </summary>
        public void InitializeAssessment()
        {
            GetTemplates().ToArray();

            var controllers = new Dictionary<string, IControlSource>();
            foreach (IControlSource controller in this.GetAll<IControlSource>())
            {
                controllers.Add(controller.GetGroupPath(), controller);
            }

            foreach (ControlledParameterTemplate template in Templates)
            {
                template.Initialize();
            }

            foreach (IGrouping<string, ControlledParameterTemplate> templateGroup in Templates.GroupBy(x => x.Controller ?? ""))
            {
                if (string.IsNullOrEmpty(templateGroup.Key))
                {
                    foreach (ControlledParameterTemplate template in templateGroup)
                    {
                        if (!template.CouldStepTo(0))
                        {
                            throw new ParameterizedCompositionException("Non-linked Template linked unable to be set to step 0",
                                template.controlledParameter.GetGroupPath());
                        }
                        template.StepTo(0);
                    }
                }
                else if (controllers.ContainsKey(templateGroup.Key))
                {
                    controllers[templateGroup.Key].RegisterControlledParameters(templateGroup);
                }
                else
                {
                    throw new ParameterizedCompositionException("Template linked to non-existing controller: " + templateGroup.Key,
                        templateGroup.First().controlledParameter.GetGroupPath());
                }
            }

            this.InitializeRandomizers(() => Randomizer);

            foreach (StimulusPropertyGroup group in this.GetAll<StimulusPropertyGroup>())
            {
                group.InitiatePhase(GenerationPhase.Experiment);
            }
        }

        /// <summary>Drops the links the control sources took in <see cref="InitializeAssessment"/>.</summary>
        public void Cleanup()
        {
            foreach (IControlSource controller in this.GetAll<IControlSource>())
            {
                controller.CleanupLinks();
            }
        }

        /// <summary>
        /// Writes the results to the script context (the task's outputs under their keys, each control source's, then
        /// each unlinked template's threshold) and returns each template's parameter with its threshold estimate, for the log.
        /// </summary>
        public JsonArray PopulateOutputs(GlobalRuntimeContext scriptContext)
        {
            TaskConfiguration?.PopulateScriptContextOutputs(scriptContext);
            foreach (IControlSource controller in this.GetAll<IControlSource>())
            {
                controller.PopulateScriptContext(scriptContext);
            }

            foreach (ControlledParameterTemplate template in Templates.Where(x => string.IsNullOrEmpty(x.Controller)))
            {
                template.FinalizeParameters(0);
                template.PopulateScriptContextOutputs(scriptContext);
            }

            var outputs = new JsonArray();
            foreach (ControlledParameterTemplate template in Templates)
            {
                var output = new JsonObject();
                output.Add("Parameter", template.GetSelectionTitle());
                output.Add("Threshold", template.GetThresholdEstimate());
                outputs.Add(output);
            }
            return outputs;
        }

        /// <summary>The current value of each controlled parameter, for a trial's log entry.</summary>
        public JsonObject GetLoggedParameters()
        {
            var parameters = new JsonArray();
            foreach (IControlled controlled in this.GetAll<IControlled>())
            {
                var parameter = new JsonObject();
                parameter.Add("Title", controlled.GetGroupAttribute().title);
                parameter.Add("Path", controlled.GetGroupPath());
                parameter.Add("Value", controlled.GetValueString());
                parameters.Add(parameter);
            }

            var logged = new JsonObject();
            logged.Add("Target", parameters);
            return logged;
        }

        /// <summary>"Title: value" for each controlled parameter (prefixed by its stimulus's title where it has one).</summary>
        public IEnumerable<string> GetControlledParameterLines()
        {
            return this.GetAll<IControlled>().Select(GetParameterLabel);
        }

        public string GetControlledParameterDisplay()
        {
            return string.Join("\n", GetControlledParameterLines());
        }

        public bool GetHasRequiredModules()
        {
            return StimulusCollection == null || StimulusCollection.GetHasRequiredModules();
        }

        public bool HasLevelRegulation()
        {
            return StimulusCollection != null && StimulusCollection.HasLevelRegulation();
        }

        /// <summary>Adds the downloadable modules the assessment plays from: the CRM talkers and the digits of its languages.</summary>
        public void PopulateModuleTypes(ICollection<ModuleType> moduleTypes)
        {
            foreach (ISpatialReleaseLanguageUser languageUser in this.GetAll<ISpatialReleaseLanguageUser>())
            {
                for (TalkerLanguage language = TalkerLanguage.English; language < TalkerLanguage.MAX; language++)
                {
                    if (languageUser.GetUsesLanguage(language))
                    {
                        AddModule(moduleTypes, ModuleType.CoordinateResponse_EN + (int)language);
                    }
                }
            }

            if (this.GetAll<DigitSequenceStimulus>().Any())
            {
                AVDAT.AVDATLanguage language = TaskConfiguration is IDigitSequenceTask digitTask
                    ? digitTask.DigitLanguage
                    : AVDAT.AVDATLanguage.English;
                AddModule(moduleTypes, ModuleType.Digits_EN + (int)language);
            }
        }

        /// <summary>
        /// The templates of the assessment's controlled parameters, in tree order: those of parameters no longer in the
        /// tree are dropped and a parameter without one gets a new template from the task's algorithm.
        /// </summary>
        public IEnumerable<ControlledParameterTemplate> GetTemplates()
        {
            IControlled[] controlledParams = this.GetRoot().GetAll<IControlled>().ToArray();
            Templates.RemoveAll(x => !controlledParams.Contains(x.controlledParameter));

            var algorithm = TaskConfiguration?.GetAlgorithm();
            foreach (IControlled controlledParam in controlledParams)
            {
                ControlledParameterTemplate template = Templates.FirstOrDefault(x => ReferenceEquals(x.controlledParameter, controlledParam));
                if (template == null && algorithm != null)
                {
                    template = algorithm.BuildTemplate(controlledParam);
                    Templates.Add(template);
                    template.SetParent(this);
                    template.InitializeProperties();
                    template.BuildPartialPropertyGroup();
                }

                if (template != null)
                {
                    yield return template;
                }
            }
        }

        /// <summary>Loads the saved assessment into this one (the templates are rebuilt for the parameters they name).</summary>
        public void Deserialize(JsonObject data)
        {
            this.Internal_Deserialize(data);

            Templates.Clear();
            JsonArray savedTemplates = data["Templates"].AsJsonArray;
            if (savedTemplates == null || savedTemplates.Count == 0 || TaskConfiguration?.GetAlgorithm() == null)
            {
                return;
            }

            var parameters = new Dictionary<string, IControlled>();
            foreach (IControlled controlled in this.GetRoot().GetAll<IControlled>())
            {
                parameters[controlled.GetGroupPath()] = controlled;
            }

            foreach (JsonValue savedTemplate in savedTemplates)
            {
                JsonObject templateData = savedTemplate.AsJsonObject;
                string path = templateData?["Path"].AsString;
                if (path == null || !parameters.ContainsKey(path))
                {
                    continue;
                }

                ControlledParameterTemplate template = TaskConfiguration.GetAlgorithm().BuildTemplate(parameters[path]);
                template.SetParent(this);
                Templates.Add(template);
                template.InitializeProperties();
                template.DeserializeTemplate(templateData);
                parameters.Remove(path);
            }
        }

        /// <summary>The saved form: the attributed members, then the templates in the order of their parameters.</summary>
        public JsonObject Serialize()
        {
            JsonObject data = this.Internal_GetSerializedData();
            GetTemplates().ToArray();
            var templates = new JsonArray();
            foreach (ControlledParameterTemplate template in Templates)
            {
                templates.Add(template.Serialize());
            }
            data.Add("Templates", templates);
            return data;
        }

        private static string GetParameterLabel(IControlled controlled)
        {
            string parentListItemTitle = controlled.GetParentListItemTitle();
            string label = controlled.GetGroupAttribute().title + ": " + controlled.GetValueString();
            return string.IsNullOrEmpty(parentListItemTitle) ? label : parentListItemTitle + " - " + label;
        }

        private static void AddModule(ICollection<ModuleType> moduleTypes, ModuleType moduleType)
        {
            if (!moduleTypes.Contains(moduleType))
            {
                moduleTypes.Add(moduleType);
            }
        }
    }
}
