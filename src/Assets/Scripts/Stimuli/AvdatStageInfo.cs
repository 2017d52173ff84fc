using AVDAT;
using RALNOFEN.Parameters;
using System.Collections.Generic;

namespace Stimuli
{
    /// <summary>
    /// A collection of settings for an EPEET: Avdat instance.
    /// </summary>
    [PropertyChoiceTitle("EPEET: Avdat", "Avdat")]
    [StringFieldDisplay("StageLabel", "Stage Label", "Avdat")]
    [EnumDropdownDisplay("SentenceLanguage", "Language", 0, "GetAvdatLanguages")]
    [IntFieldDisplay("StartingLength", "Starting Length", 3, 1, int.MaxValue, "")]

    [IntFieldDisplay("MinimumLength", "Minimum Length", 5, 1, 9, "")]
    [IntFieldDisplay("MaximumLength", "Maximum Length", 7, 1, 9, "")]
    [IntFieldDisplay("ItemShowTimeMS", "Item Show Time", 500, 0, int.MaxValue, "ms")]
    [IntFieldDisplay("ItemBlankTimeMS", "Item Blank Time", 500, 0, int.MaxValue, "ms")]


    [DoubleFieldDisplay("TimeLimitPerTrial", "Time Limit per Trial", 5.0, 0d, double.MaxValue, "s")]
    [DoubleFieldDisplay("AdditionalTimePerLetter", "Additional Time per Letter", 0.75, 0d, double.MaxValue, "s")]
    public class AvdatStageInfo : GeneralBatteryStageInfo
    {
        /// <summary>
        /// Gets which properties the engine should listen for.
        /// </summary>
        [AppendSelection(typeof(AvdatSingleModalityType), typeof(AvdatDualModalityType))]
        public IAvdatModalityType AvdatModalityType { get; set; }

        /// <summary>
        /// Gets the AvdatLanguage to use when testing.
        /// </summary>
        [DisplayInputField("SentenceLanguage")]
        public AVDATLanguage AvdatLanguage { get; set; }

        /// <summary>
        /// Gets the starting length of each list to try. This should be larger than if not using a random drop point.
        /// </summary>
        [DisplayInputField("StartingLength")]
        public int StartingLength { get; set; }

        /// <summary>
        /// Gets the shortest possible length at which to terminate the test. No session will drop below this length before completing.
        /// </summary>
        [DisplayInputField("MinimumLength")]
        public int MinimumLength { get; set; }

        /// <summary>
        /// Gets the longest possible length at which to terminate the test. No session will exceed this length before completing.
        /// </summary>
        [DisplayInputField("MaximumLength")]
        public int MaximumLength { get; set; }

        /// <summary>
        /// Gets the amount of time (ms) to show a target item.
        /// </summary>
        [DisplayInputField("ItemShowTimeMS")]
        public int ItemShowTimeMS { get; set; }

        /// <summary>
        /// Gets the amount of time (ms) to show a blank screen after a target item is shown.
        /// </summary>
        [DisplayInputField("ItemBlankTimeMS")]
        public int ItemBlankTimeMS { get; set; }

        /// <summary>
        /// Gets the amount of time (s) before timing out an attempt without a response.
        /// </summary>
        [DisplayInputField("TimeLimitPerTrial")]
        public double TimeLimitPerTrial { get; set; }

        /// <summary>
        /// Gets the amount of time (s) to add to the time limit per trial for each letter in the series.
        /// </summary>
        [DisplayInputField("AdditionalTimePerLetter")]
        public double AdditionalTimePerLetter { get; set; }

        /// <summary>
        /// Provides a dropdown of available languages for use with AVDAT.
        /// </summary>
        public static List<ValueNamePair> GetAvdatLanguages()
        {
            // The dropdown offers value 0 as English and 1 as Spanish. The SentenceLanguage
            // attribute above uses 0 as its default.
            return new List<ValueNamePair> { new ValueNamePair(0, "English"), new ValueNamePair(1, "Spanish") };
        }

        /// <summary>
        /// Looks for languages to populate module data.
        /// </summary>
        /// <remarks>It discriminates between English and Spanish.</remarks>
        /// <param name="moduleTypes">The anticipated list of available modules at the end of the initialization process.</param>
        public override void PopulateModuleTypes(ICollection<ModuleType> moduleTypes)
        {
            // Both language modules are always listed, whatever AvdatLanguage is set to.
            moduleTypes.Add(ModuleType.AVDAT_EN);
            moduleTypes.Add(ModuleType.AVDAT_SP);
        }

        public override string DisplayStageTypeText
        {
            get { return "Avdat"; }
        }

        /// <summary>
        /// Both DisplayText and DisplayName return the user-entered StageLabel, so an empty label
        /// shows as empty in both places.
        /// </summary>
        public override string DisplayText
        {
            get { return this.StageLabel; }
        }

        public override string DisplayName
        {
            get { return this.StageLabel; }
        }
    }
}
