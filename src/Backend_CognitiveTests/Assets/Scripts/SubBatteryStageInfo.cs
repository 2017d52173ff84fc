using System.Collections.Generic;
using System.Linq;

using RALNOFEN.Parameters;
using RALNOFEN.Scripting;

namespace Stimuli
{
    /// <summary>
    /// Runs every stage of another saved battery in its place. The battery runner verifies and runs the named
    /// battery's stages itself, so the stage has no variables of its own.
    /// </summary>
    [PropertyChoiceTitle("SubBattery", "SubBattery")]
    [PropertyChoiceInfo("Run all the stages of another battery.")]
    [StringFieldDisplay("StageLabel", "Stage Label", "SubBattery")]
    [StringDropdownDisplay("BatteryName", "Battery", null, display: false, modifierMethodName: nameof(GetBatteriesList))]
    public class SubBatteryStageInfo : BatteryStageInfo
    {
        [DisplayInputField("StageLabel")]
        public string StageLabel { get; set; }

        [DisplayInputField("BatteryName")]
        public string BatteryName { get; set; }

        public override string DisplayStageTypeText => "SubBattery";

        public override string DisplayText => $"{this.StageLabel} ({this.BatteryName})";

        public override string DisplayName => $"{this.StageLabel} ({this.BatteryName})";

        public override bool IsTestable => true;

        public override bool IsVisualizable => false;

        public override bool UsesStandardEditor => true;

        /// <summary>The saved battery this stage runs, or null when none of that name is loaded.</summary>
        public BatteryInfo GetBattery()
        {
            return Serialization.BatterySerialization.GetBattery(this.BatteryName);
        }

        public static List<string> GetBatteriesList()
        {
            return Serialization.BatterySerialization.GetBatteryNames().ToList();
        }

        public override bool GetShouldRun(GlobalRuntimeContext globalContext)
        {
            return true;
        }

        public override void UpdateStateVarRectifier(InputRectificationContainer rectifier)
        {
            // The sub-battery's own stages are rectified by BatteryManager, which walks into it.
        }

        public override bool CurrentValuesValid()
        {
            return this.GetBattery() != null;
        }
    }
}
