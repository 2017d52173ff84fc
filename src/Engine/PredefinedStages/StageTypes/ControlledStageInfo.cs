using System;
using System.Collections.Generic;
using System.Linq;
using RALNOFEN.Localization;
using RALNOFEN.Mathematics;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Algorithms;
using RALNOFEN.Scripting;
using LightJson;

namespace Stimuli
{
	[TaskGroupTerminator]
	public abstract class ControlledStageInfo : GeneralBatteryStageInfo
	{
		[PropertyGroupList("Templates", false)]
		protected List<ControlledParameterTemplate> Templates { get; set; } = new List<ControlledParameterTemplate>();
		/// <summary>
		/// Seeded once from CustomRandom. Every randomizer in the stage draws from this single
		/// generator (see InitializeRandomizers in Initialize).
		/// </summary>
		private Random Randomizer { get; } = new Random(CustomRandom.Next());

		protected abstract ControlledStageInfo ConstructFromJson(JsonObject serialized);
		public abstract IAlgorithm GetAlgorithm();

		/// <summary>
		/// Sets up all elements of the stage that need to be set up before the game is generated.
		/// All properties that determine how to generate the game will get set now.
		/// </summary>
		public void InitializeScripts(GlobalRuntimeContext globalContext)
		{
			// Groups run in ascending InitPriority, so a group that depends on another needs a
			// higher value.
			foreach (var group in this.GetAll<IBescriptedPropertyGroup>().OrderBy(x => x.InitPriority))
			{
				group.Initialize(globalContext);
			}
		}

		/// <summary>
		/// Initializes all elements of the control group from the parameter values. This
		/// tells the control group knows what to control, how to control, and how it relates to other controls
		/// in the control group.
		/// </summary>
		public void Initialize()
		{
			// Called for its side effect. Enumerating the lazy GetTemplates syncs Templates with
			// the current controlled parameters before anything below reads it; the array itself
			// is never read.
			var foundTemplates = GetTemplates().ToArray();

			var sources = new Dictionary<string, IControlSource>();
			foreach (var sourceGroup in this.GetAll<IControlSource>())
			{
				// Dictionary.Add throws if two control sources report the same group path.
				sources.Add(sourceGroup.GetGroupPath(true), sourceGroup);
			}

			foreach (var template in Templates)
			{
				template.Initialize();
			}

			// Templates are grouped by controller name. An empty or null name means unlinked, and
			// those templates are fixed at step 0. A known name hands the group to that source,
			// and an unknown name throws.
			foreach (var controllerCluster in Templates.GroupBy(x => x.Controller))
			{
				if (string.IsNullOrEmpty(controllerCluster.Key))
				{
					foreach (var template in controllerCluster)
					{
						if (!template.CouldStepTo(0))
						{
							throw new RALNOFEN.Parameters.Exceptions.ParameterizedCompositionException("Non-linked Template linked unable to be set to step 0", template.controlledParameter.GetGroupPath(true));
						}
						template.StepTo(0);
					}
				}
				else if (sources.ContainsKey(controllerCluster.Key))
				{
					sources[controllerCluster.Key].RegisterControlledParameters(controllerCluster);
				}
				else
				{
					throw new RALNOFEN.Parameters.Exceptions.ParameterizedCompositionException($"Template linked to non-existing controller: {controllerCluster.Key}", controllerCluster.First().controlledParameter.GetGroupPath(true));
				}
			}

			// Runs after all templates are stepped or registered, so the randomizers are set up
			// against the linked state.
			this.InitializeRandomizers(() => Randomizer);

			// The Initializing phase runs last, once templates, sources and randomizers are ready.
			InitiatePhase(GenerationPhase.Initializing);

		}

		/// <summary>
		/// This is a separate call that can be done multiple times, and re-do all dynamic calculations that are
		/// possible from known values, and calculate values for elements of the stage that have not been dealt with.
		/// </summary>
		public void InitiatePhase(GenerationPhase phase)
		{
			foreach (var stimulusProps in this.GetAll<StimulusPropertyGroup>())
			{
				stimulusProps.InitiatePhase(phase);
			}
		}

		/// <summary>
		/// This is called before the trial actually starts. This will build everything that can be built.
		/// Things that cannot be built or need information at the time of rendering should be done within the
		/// standard update loop.
		/// </summary>
		public void PrepareTrial()
		{
			InitiatePhase(GenerationPhase.Generation);
		}

		/// <summary>
		/// Retrieves the list of templates that are stored internally.
		/// If a controlled parameter that is linked to by a template no longer exists
		/// in the data tree, that template is removed.
		/// If a new controlled variable has appeared, it will add a template for it.
		/// </summary>
		public IEnumerable<ControlledParameterTemplate> GetTemplates()
		{
			// Searches from the root, not only this stage, so the controlled parameters anywhere
			// in the tree get templates.
			var controlledParams = this.GetRoot().GetAll<IControlled>().ToArray();
			Templates.RemoveAll(x => !controlledParams.Contains(x.controlledParameter));

			foreach (var controlledParam in controlledParams)
			{
				// IControlled is an interface, so == here compares references.
				var result = Templates.Where(x => x.controlledParameter == controlledParam).FirstOrDefault();
				if (result == null)
				{
					// A new parameter gets a template from the current algorithm. The template is
					// parented and initialized before it is yielded.
					result = GetAlgorithm().BuildTemplate(controlledParam);
					Templates.Add(result);
					result.SetParent(this);
					result.InitializeProperties();
					result.BuildPartialPropertyGroup();
				}

				if (result != null)
				{
					yield return result;
				}
			}
		}

		/// <summary>
		/// Responsible for destroying references, callbacks, etc.
		/// </summary>
		public void Cleanup()
		{
			foreach (var control in this.GetAll<IControlSource>())
			{
				control.CleanupLinks();
			}
		}

		/// <summary>
		/// Populates the script context.
		/// </summary>
		public void PopulateOutputs(GlobalRuntimeContext scriptContext)
		{
			foreach (var group in this.GetAll<IControlSource>())
			{
				group.PopulateScriptContext(scriptContext);
			}
			//Any leftover slots exist
			foreach (var template in Templates.Where(x => string.IsNullOrEmpty(x.Controller)))
			{
				// Unlinked templates are finalized with 0.0, matching the step 0 they were set to
				// in Initialize.
				template.FinalizeParameters(0.0);
				template.PopulateScriptContextOutputs(scriptContext);
			}
			// The stage's own outputs are written after all control sources and templates.
			this.PopulateScriptContextOutputs(scriptContext);
		}

		/// <summary>
		/// Provides an array of the final values of templates which define data cutoffs used for how well people
		/// are doing in this test.
		/// </summary>
		public JsonArray GetThresholds()
		{
			JsonArray result = new JsonArray();
			foreach (var template in Templates)
			{
				result.Add(new JsonObject()
				{
					{ "Parameter", template.GetSelectionTitle() },
					{ "Threshold", template.GetThresholdEstimate() }
				});
			}
			return result;
		}

		/// <summary>
		/// Provides the full list of all parameters available (controlled variables) for this stage as a key-value pair object.
		/// </summary>
		public JsonObject GetLoggedParameters()
		{
			// Select is lazy and only runs at ToArray() below.
			var parameters = this.GetAll<IControlled>().Select(x => 
				{
					return new JsonValue(new JsonObject()
					{
						{ "Title", x.GetGroupAttribute().title },
						{ "Path", x.GetGroupPath(true) },
						{ "Value", x.GetValueString() }
					});
				});

			return new JsonObject
				{
					{"Target", new JsonArray(parameters.ToArray())}
				};
		}

		public ControlledStageInfo CloneBase()
		{
			// Clones by serializing and rebuilding, so only state that Serialize writes is copied.
			return ConstructFromJson(Serialize());
		}

		public override bool UsesStandardEditor => false;

		public override void Deserialize(JsonObject data)
		{
			base.Deserialize(data);

			// Cleared even when the data has no "Templates" key, which leaves the stage with no
			// templates.
			Templates.Clear();
			if (data.ContainsKey("Templates"))
			{
				if (data["Templates"].AsJsonArray.Count > 0)
				{
					var controlledParams = new Dictionary<string, IControlled>();
					foreach (var param in this.GetRoot().GetAll<IControlled>())
					{
						// Throws if two controlled parameters share a path.
						controlledParams.Add(param.GetGroupPath(true), param);
					}
					foreach (var template in data["Templates"].AsJsonArray)
					{
						var templateAsObj = (JsonObject)template;
						// Entries whose path no longer matches a parameter are dropped. Removing
						// each path after use means a second entry with the same path is also
						// skipped.
						if (controlledParams.ContainsKey((string)templateAsObj["Path"]))
						{
							var newTemplate = GetAlgorithm().BuildTemplate(controlledParams[(string)templateAsObj["Path"]]);
							// The parent and properties are set before DeserializeTemplate, so the
							// saved values are applied last.
							newTemplate.SetParent(this);
							Templates.Add(newTemplate);
							newTemplate.InitializeProperties();
							newTemplate.DeserializeTemplate(templateAsObj);
							controlledParams.Remove((string)templateAsObj["Path"]);
						}
					}
				}
			}
		}

		public override JsonObject Serialize()
		{
			var result = base.Serialize();

			JsonArray templateData = new JsonArray();
			// Forces the lazy sync so stale templates are removed and new ones added before
			// Templates is written.
			GetTemplates().ToArray();
			foreach (var template in Templates)
			{
				templateData.Add(template.Serialize());
			}
			result.Add("Templates", templateData);

			return result;
		}
	}
}
