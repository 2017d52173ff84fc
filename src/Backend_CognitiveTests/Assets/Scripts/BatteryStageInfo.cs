using System;
using System.Collections.Generic;
using System.Net.Http;

using UnityEngine;
using UnityEngine.UI;
using Convert = System.Convert;

using RALNOFEN.Scripting;
using RALNOFEN.Parameters;
using RALNOFEN.Utility;

using LightJson;
using LightJson.Serialization;
using System.Linq;

using ACT.Question;
using ACT.Drawing;
using ACT.TrailMaking;
using ACT.WordList;
using Stimuli.PL;
using Stimuli.Pod;


namespace Stimuli
{
    /// <summary>
    /// This is the base class for all stage info which are serialized along with Batteries, and used to determine
    /// behavior in the BatteryScheduler. Inherit from this
    /// whenever creating a new stage.
    /// 
    /// MANDATORY ATTRIBUTES
    /// - PropertyChoiceTitle: This attribute defines what name to display in the UI when selecting new stages to add to a battery.
    /// 
    /// Creating new Property Attributes (see RALNOFEN.Parameters)
    /// - To add new fields to be edited in the BatteryCustomizationUI, use the PropertyAttributes system from RALNOFEN.Parameters
    /// and label them with StateVarDisplay attributes.
    /// 
    /// </summary>
    [PropertyGroupTitle("Battery Stage")]
    public abstract class BatteryStageInfo : CommonPropertyGroup
    {
        /// <summary>
        /// The name of the type of this stage info.
        /// </summary>
        public abstract string DisplayStageTypeText { get; }
        /// <summary>
        /// The text representation of this stage. Used in places like debugging menus.
        /// </summary>
        public abstract string DisplayText { get; }
        /// <summary>
        /// The name of this stage displayed in the customization UI stage lists.
        /// </summary>
        public abstract string DisplayName { get; }
        /// <summary>
        /// Is this stage testable, i.e. should the stage be available on the Test menu?
        /// </summary>
        public abstract bool IsTestable { get; }
        /// <summary>
        /// Can this stage be added to a visualization?
        /// </summary>
        public abstract bool IsVisualizable { get; }
        /// <summary>
        /// Does this StageInfo use a standard JSON editor in the Battery Customization UI rather than a custom UI?
        /// </summary>
        public abstract bool UsesStandardEditor { get; }
        /// <summary>
        /// Represents the relationship between the stage's keys and the BatteryScheduler's StateVars.
        /// Runtime values used in the Scheduler will be sent to BatteryStages as local variables. So, when a script is loaded as part of the stage,
        /// the scheduler will ensure that the associated values are available and updated when required.
        /// </summary>
        public abstract void UpdateStateVarRectifier(InputRectificationContainer rectifier);
        /// <summary>
        /// Determines whether this battery stage should be run. This function has access to the scheduler's local variable space
        /// via the global context.
        /// </summary>
        public abstract bool GetShouldRun(GlobalRuntimeContext globalContext);
        /// <summary>
        /// BatteryCustomizationUI uses this function to determine whether this BatteryStage is in a legal state.
        /// </summary>
        public abstract bool CurrentValuesValid();

        /// <summary>
        /// This method allows a battery stage to add ModuleTypes to the battery's requirements. Only individual EXPRESS Test modules
        /// need to add their module types - simple inclusions like Sigma or PLTypes can leave this unimplemented.
        /// </summary>
        /// <param name="moduleTypes"></param>
        public virtual void PopulateModuleTypes(ICollection<ModuleType> moduleTypes) { }

        /// <summary>
        /// This collects URLs from subcontexts. Most stages return an empty enumerable, which uses internal identifiers rather than explicit URLs, but stages which acquire their content differently (like disk) can return URLs.
        /// </summary>
		public virtual IEnumerable<string> DirectDownloadURLs()
        {
            // The default is no direct URLs, so stages that use internal identifiers need no
            // override. Callers can enumerate the result without a null check.
            return Enumerable.Empty<string>();
        }
    }
}
