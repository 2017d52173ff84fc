/*
 * Holds the settings of the knowledge builders task. These are trials per round (1 to 10, default
 * 10), rounds (1 to 15, default 15), pass and fail thresholds as fractions (0 to 1, defaults 0.8
 * and 0.5), and the URL of the questions JSON. The stage registers the KnowledgeBuilder module
 * type and reports that URL as its only direct download.
 */
using RALNOFEN.Extensions.Linq;
using RALNOFEN.Parameters;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Stimuli
{
    [PropertyChoiceTitle("Knowledge Builders Task", "KB Task")]
    [PropertyChoiceInfo("The Knowledge Builders Task")]
    [StringFieldDisplay("StageLabel", "Stage Label", "KB Task")]
    [StringFieldDisplay("QuestionsJsonURL", "Json URL", @"https://content.example/PART/Images/kbquestions.json")]
    [IntFieldDisplay("Trials", "Trials per Round", 10, 1, 10)]
    [IntFieldDisplay("Rounds", "Num of Rounds", 15, 1, 15)]
    [DoubleFieldDisplay("PassThreshold", "Pass % Threshold", 0.8, 0, 1)]
    [DoubleFieldDisplay("FailThreshold", "Fail % Threshold", 0.5, 0, 1)]
    public class KBStageInfo : GeneralBatteryStageInfo
    {
        public override string DisplayText => StageLabel;

        public override string DisplayName => StageLabel;

        public override string DisplayStageTypeText
        {
            get => "KB Task";
        }

        [DisplayInputField("Trials")]
        public int Trials { get; set; }

        [DisplayInputField("Rounds")]
        public int Rounds { get; set; }

        /// <summary>
        /// Thresholds are fractions rather than percentages: 0.8 means 80%.
        /// </summary>
        [DisplayInputField("PassThreshold")]
        public double PassThreshold { get; set; }

        [DisplayInputField("FailThreshold")]
        public double FailThreshold { get; set; }

        [DisplayInputField("QuestionsJsonURL")]
        public string QuestionsJsonURL { get; set; }

        public override void PopulateModuleTypes(ICollection<ModuleType> moduleTypes)
        {
            moduleTypes.Add(ModuleType.KnowledgeBuilder);
        }

        /// <summary>
        /// Wraps the questions URL as a one-item sequence, making it the stage's sole direct
        /// download.
        /// </summary>
        public override IEnumerable<string> DirectDownloadURLs()
        {
            return QuestionsJsonURL.ToSingleItemEnumberable();
        }
    }
}
