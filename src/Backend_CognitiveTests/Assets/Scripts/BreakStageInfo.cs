/*
 * Defines a timed break stage with a duration in seconds, a message, and flags for ending
 * automatically at timeout and for allowing the break to be skipped. Its display text joins the
 * stage label with a readable form of the duration.
 */
using System.Collections.Generic;
using System.Linq;

using RALNOFEN.Parameters;

namespace Stimuli
{
    [PropertyChoiceTitle("Break", "", ChoiceRenderingModifier.None)]
    [PropertyChoiceInfo("Initiate a timed break.")]
    [StringFieldDisplay("StageLabel", "Stage Label", "Break")]
    [IntFieldDisplay("Duration", "Break Duration", 60, 0, int.MaxValue, "s")]
    [MultiLineStringFieldDisplay("BreakText", "Break Text", "Take a break")]
    [BoolDisplay("AutoEnd", "Automatically End at Timeout", true)]
    [BoolDisplay("AllowSkip", "Allow Skipping", false)]
    public class BreakStageInfo : GeneralBatteryStageInfo
    {
        /// <summary>
        /// Duration is stored as a whole number of seconds.
        /// </summary>
        [DisplayInputField("Duration")]
        public int BreakDuration { get; set; }

        [DisplayInputField("BreakText")]
        public string BreakText { get; set; }

        [DisplayInputField("AutoEnd")]
        public bool AutomaticallyEndBreak { get; set; }

        [DisplayInputField("AllowSkip")]
        public bool AllowSkipBreak { get; set; }

        public override string DisplayStageTypeText
        {
            get
            {
                return "Break";
            }
        }

        public override string DisplayText
        {
            get
            {
                // DisplayText and DisplayName produce the same string, for example "Break (1
                // minutes 30 seconds)".
                return $"{this.StageLabel} ({this.GetBreakDurationString()})";
            }
        }

        public override string DisplayName
        {
            get
            {
                return $"{this.StageLabel} ({this.GetBreakDurationString()})";
            }
        }

        /// <summary>
        /// The duration is split into whole minutes and leftover seconds. For example, 150 gives "2
        /// minutes 30 seconds", 120 gives "2 minutes", 45 gives "45 seconds", and 0 gives "0
        /// seconds".
        /// </summary>
        private string GetBreakDurationString()
        {
            int minutes = this.BreakDuration / 60;
            int seconds = this.BreakDuration % 60;

            if (minutes > 0)
            {
                if (seconds == 0)
                {
                    return $"{minutes} minutes";
                }

                return $"{minutes} minutes {seconds} seconds";
            }

            return $"{seconds} seconds";
        }

        /// <summary>
        /// Returns the names of all saved batteries as reported by BatterySerialization.
        /// </summary>
        public static List<string> GetBatteriesList()
        {
            return Serialization.BatterySerialization.GetBatteryNames().ToList();
        }
    }
}
