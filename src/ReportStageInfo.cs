/*
 * Builds a report stage that shows a header, a body and a list of labelled values, each element
 * naming a key. Validation requires a key and a label on every element. Rectification registers
 * each key as an unsatisfied variable, then passes the container on to the stage's precursor.
 */
using RALNOFEN.Localization;
using RALNOFEN.Parameters;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Stimuli
{
    [PropertyGroupTitle("Report Stage Element", "")]
    [PropertyChoiceTitle("Report Value", "", ChoiceRenderingModifier.Default)]
    [StringFieldDisplay("Key", "Key", "")]
    public class ReportStageElement : RALNOFEN.Parameters.CommonPropertyGroup   {

        [PropertyGroupItemTitle("ItemTitle")]
        public string LabelText { get; set; }
        [RALNOFEN.Parameters.DisplayOutputFieldKey("Key")]
        public string Key { get; set; }
        /// <summary>
        /// Starts as typeof(string), and nothing in these classes changes it.
        /// </summary>
        public Type type = typeof(string);
    }


    [PropertyChoiceTitle("Report", "", ChoiceRenderingModifier.Default)]
    [PropertyChoiceInfo("Display some values to the user.")]
    [StringFieldDisplay("StageLabel", "Stage Label", "Report")]
    [StringFieldDisplay("Header", "Header", "Report")]
    [MultiLineStringFieldDisplay("Body", "Body", "")]
    public class ReportStageInfo : GeneralBatteryStageInfo
    {
        [RALNOFEN.Parameters.DisplayInputField("Header")]
        public string HeaderText { get; set; }

        [RALNOFEN.Parameters.DisplayInputField("Body")]
        public string BodyText { get; set; }

        [PropertyGroupList("Elements", true)]
        [AppendAddition(typeof(ReportStageElement))]
        public List<ReportStageElement> Elements { get; set; }

        public override string DisplayStageTypeText => "Report";
        public override string DisplayText => StageLabel;

        public override string DisplayName => StageLabel;

        /// <summary>
        /// Returns false at the first element missing a key or a label; an empty list goes straight
        /// to the base check.
        /// </summary>
        public override bool CurrentValuesValid()
        {
            foreach(var el in Elements)
            {
                if(string.IsNullOrEmpty(el.Key))
                {
                    return false;
                }
                if(string.IsNullOrEmpty(el.LabelText))
                {
                    return false;
                }
            }
            return base.CurrentValuesValid();
        }
        public override void UpdateStateVarRectifier(InputRectificationContainer rectifier)
        {
			// Adds each key only once, so two elements sharing a key leave a single entry, then
			// hands the same rectifier to StagePrecursor.
			foreach (var el in Elements)
			{
				var key = el.Key;
				if (rectifier.unsatisfiedVariables.Contains(key) == false)
					rectifier.unsatisfiedVariables.Add(key);
			}

			base.StagePrecursor.UpdateStateVarRectifier(rectifier);
        }
            
    }
}
