/*
 * Provides an editor-only stage whose purpose is to produce a copy of another stage. The user
 * picks either a saved battery or the battery currently being edited, then picks a stage by its
 * position in that battery. Lookups that fail are shown as a single entry with value -1, and
 * GetBatteryStageInfo returns null for that value. The display and runtime members throw
 * NotSupportedException, so this type cannot be shown or run as an ordinary stage.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RALNOFEN.Parameters;
using RALNOFEN.Scripting;

using Convert = System.Convert;

namespace Stimuli
{
    [PropertyChoiceTitle("Clone Battery Stage", "", ChoiceRenderingModifier.None)]
    [PropertyChoiceInfo("Create a copy of the specified Battery Stage.")]
    [StringDropdownDisplay("BatteryName", "Battery", null, false, nameof(GetBatteriesList), true)]
    [EnumDropdownDisplay("BatteryStageIndex", "Battery Stage", 0, nameof(GetBatteryStagesList))]
    public class CloneBatteryStageInfo : BatteryStageInfo
    {
        /// <summary>
        /// A sentinel battery name that redirects lookups to BatteryCustomizationUI's current stage
        /// list instead of to saved batteries.
        /// </summary>
        private const string CURRENT_BATTERY_LABEL = "<Current Battery>";

        [DisplayInputField("BatteryName")]
        public string BatteryName { get; set; }

        [DisplayInputField("BatteryStageIndex")]
        public int BatteryStageIndex { get; set; }

        public override string DisplayStageTypeText => throw new NotSupportedException();

        public override string DisplayText => throw new NotSupportedException();

        public override string DisplayName => throw new NotSupportedException();

        public override bool IsTestable => false;

        public override bool IsVisualizable => false;

        public override bool UsesStandardEditor => false;

        public static List<string> GetBatteriesList()
        {
            // The sentinel label is placed first, ahead of every saved battery name.
            return Serialization.BatterySerialization.GetBatteryNames().Prepend(CURRENT_BATTERY_LABEL).ToList();
        }

        /// <summary>
        /// Entry values are list positions. For example, stages [A, B] give (0, "A") and (1, "B"),
        /// so BatteryStageIndex holds a physical index.
        /// </summary>
        public List<ValueNamePair> GetBatteryStagesList()
        {
            if (BatteryName == CURRENT_BATTERY_LABEL)
            {
                // The result is null when no GetCurrentStageList delegate is set or when the
                // delegate itself returns null.
                var stages = BatteryCustomizationUI.GetCurrentStageList?.Invoke();
                if (stages is null)
                {
                    return new List<ValueNamePair>
                    {
                        new ValueNamePair(-1, "Invalid"),
                    };
                }
                else if (!stages.Any())
                {
                    return new List<ValueNamePair>
                    {
                        new ValueNamePair(-1, "None"),
                    };
                }

                return stages.Select((x, i) => new ValueNamePair(i, x.DisplayText)).ToList();
            }

            var battery = Serialization.BatterySerialization.GetBattery(BatteryName);
            if (battery is null)
            {
                return new List<ValueNamePair>
                {
                    new ValueNamePair(-1, "Invalid"),
                };
            }

            var list = battery.Stages
                .Select((x, i) => new ValueNamePair(i, x.DisplayText))
                .ToList();

            if (list.Count == 0)
            {
                list.Add(new ValueNamePair(-1, "None"));
            }

            return list;
        }

        public BatteryStageInfo GetBatteryStageInfo()
        {
            // -1 is the value of the "Invalid" and "None" entries, so it means nothing is
            // selected.
            if (BatteryStageIndex == -1)
            {
                return null;
            }

            if (BatteryName == CURRENT_BATTERY_LABEL)
            {
                var stages = BatteryCustomizationUI.GetCurrentStageList?.Invoke()?.ToList();
                if (stages is null)
                {
                    return null;
                }

                // An index past the end of the current list yields null rather than an exception.
                if (BatteryStageIndex >= stages.Count)
                {
                    return null;
                }

                return BatteryInfo.CreateStageClone(stages[BatteryStageIndex]);
            }

            var battery = Serialization.BatterySerialization.GetBattery(BatteryName);
            if (battery is null)
            {
                return null;
            }

            // For saved batteries, GetOrphanedStageClone performs the bounds check and returns
            // null when the index is out of range.
            return battery.GetOrphanedStageClone(BatteryStageIndex);
        }

        public override void UpdateStateVarRectifier(InputRectificationContainer rectifier)
        {
            throw new NotSupportedException();
        }

        public override bool CurrentValuesValid()
        {
            // The selection is valid only if a copy can actually be produced, so each check builds
            // a full stage clone.
            return GetBatteryStageInfo() is not null;
        }

        public override bool GetShouldRun(GlobalRuntimeContext globalContext)
        {
            throw new NotSupportedException();
        }
    }
}
