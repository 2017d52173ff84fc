/*
 * Configures a cancellation task stage and holds its results. The inputs are the instruction and
 * score toggles, block lengths in seconds, how many practice, single and mixed blocks to run, the
 * stimulus set, and the time allowed per row. Results arrive through a single NotifyStats call,
 * which fills eight output properties. Each output property is paired with a string property
 * carrying the same field name through DisplayOutputFieldKey.
 */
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
using RALNOFEN.Parameters.Exceptions;

using static D2Engine;

namespace Stimuli
{
    // PropertyChoiceTitle supplies the name shown when choosing stages to add to a battery. The
    // base stage class requires this attribute on every stage type.
    [PropertyChoiceTitle("Cancellation Task", "CancellationTask")]
    [PropertyChoiceInfo("The Cancellation Task")]
    [StringFieldDisplay("StageLabel", "Stage Label", "Cancellation Task")]
    [BoolDisplay("EnableInstructions", "Enable Instructions", emptyFieldValue: true)]
    [BoolDisplay("ShowScore", "Show Score", emptyFieldValue: true)]
    [IntFieldDisplay("SingleBlockLength", "Single Block Length", 70, unitText: "s")]
    [IntFieldDisplay("MixedBlockLength", "Mixed Block Length", 210, unitText: "s")]
    [IntFieldDisplay("PracticeBlockAmount", "Practice Block Amount", 1, unitText: "")]
    [IntFieldDisplay("SingleBlockAmount", "Single Block Amount", 1, unitText: "")]
    [IntFieldDisplay("MixedBlockAmount", "Mixed Block Amount", 1, unitText: "")]
    [EnumDropdownDisplay("StimSet", "Stim Set", 1, "GetStimSet")]
    [IntFieldDisplay("PracticeBlockAmount", "Practice Block Amount", 1, unitText: "")]
    [IntFieldDisplay("SingleBlockAmount", "Single Block Amount", 1, unitText: "")]
    [IntFieldDisplay("MixedBlockAmount", "Mixed Block Amount", 1, unitText: "")]
    [DoubleFieldDisplay("TimePerRow", "Time Per Row", emptyFieldValue: 6, unitText: "s")]

    //These are all the outputs, primarily used to see them better in debug
    [StringFieldDisplay("CancellationHits", "Cancellation Hits Output", emptyFieldValue: "")]
    [StringFieldDisplay("CancellationMisses", "Cancellation Misses Output", emptyFieldValue: "")]
    [StringFieldDisplay("CancellationFalseAlarms", "Cancellation False Alarms Output", emptyFieldValue: "")]
    [StringFieldDisplay("CancellationCorrectRejections", "Cancellation Correct Rejections Output", emptyFieldValue: "")]
    [StringFieldDisplay("TotalHitAccuracy", "Total Hit Accuracy Output", emptyFieldValue: "")]
    [StringFieldDisplay("ConcentrationPerformance", "Concentration Performance Output", emptyFieldValue: "")]
    [StringFieldDisplay("TotalPerformance", "Total Performance Output", emptyFieldValue: "")]
    [StringFieldDisplay("TotalPerfectRows", "Total Perfect Rows Output", emptyFieldValue: "")]
    [StringFieldDisplay("StageLabel", "Stage Label", "Cancellation Task")]

    public class CancellationTaskStageInfo : GeneralBatteryStageInfo
    {
        // The dropdown for this field gets its entries from GetStimSet, which the class attribute
        // names as a string.
        [DisplayInputField("StimSet")]
        public D2Engine.StimSet StimSet { get; set; }

        [DisplayInputField("EnableInstructions")]
        public bool EnableInstructions { get; set; }

        [DisplayInputField("ShowScore")]
        public bool ShowScore { get; set; }

        // Measured in seconds, as the field's unit text states; MixedBlockLength below uses the
        // same unit.
        [DisplayInputField("SingleBlockLength")]
        public int SingleBlockLength { get; set; }

        [DisplayInputField("MixedBlockLength")]
        public int MixedBlockLength { get; set; }

        // These three counts set how many practice, single and mixed blocks are run.
        [DisplayInputField("PracticeBlockAmount")]
        public int PracticeBlockAmount { get; set; }

        [DisplayInputField("SingleBlockAmount")]
        public int SingleBlockAmount { get; set; }

        [DisplayInputField("MixedBlockAmount")]
        public int MixedBlockAmount { get; set; }

        // Seconds allowed per row, given as a double; an empty field falls back to 6.
        [DisplayInputField("TimePerRow")]
        public double TimePerRow { get; set; }

        // The output values from here on are written only by NotifyStats in this class. Each one
        // is followed by its paired key property.
        [OutputField("CancellationHits")]
        public int CancellationHits { get; set; }
        [DisplayOutputFieldKey("CancellationHits")]
        public string CancellationHitsKey { get; set; }
        [OutputField("CancellationMisses")]
        public int CancellationMisses { get; set; }
        [DisplayOutputFieldKey("CancellationMisses")]
        public string CancellationMissesKey { get; set; }
        [OutputField("CancellationFalseAlarms")]
        public int CancellationFalseAlarms { get; set; }
        [DisplayOutputFieldKey("CancellationFalseAlarms")]
        public string CancellationFalseAlarmsKey { get; set; }
        [OutputField("CancellationCorrectRejections")]
        public int CancellationCorrectRejections { get; set; }
        [DisplayOutputFieldKey("CancellationCorrectRejections")]
        public string CancellationCorrectRejectionsKey { get; set; }
        // Stored as a float, while the other accuracy and performance outputs are doubles,
        // matching the parameter types of NotifyStats.
        [OutputField("TotalHitAccuracy")]
        public float TotalHitAccuracy { get; set; }
        [DisplayOutputFieldKey("TotalHitAccuracy")]
        public string TotalHitAccuracyKey { get; set; }
        [OutputField("ConcentrationPerformance")]
        public double ConcentrationPerformance { get; set; }
        [DisplayOutputFieldKey("ConcentrationPerformance")]
        public string ConcentrationPerformanceKey { get; set; }
        [OutputField("TotalPerformance")]
        public double TotalPerformance { get; set; }
        [DisplayOutputFieldKey("TotalPerformance")]
        public string TotalPerformanceKey { get; set; }
        [OutputField("TotalPerfectRows")]
        public double TotalPerfectRows { get; set; }
        [DisplayOutputFieldKey("TotalPerfectRows")]
        public string TotalPerfectRowsKey { get; set; }
        // DisplayText and DisplayName both return StageLabel unchanged, so the list entry shows
        // only the label.
        public override string DisplayText
        {
            get
            {
                return StageLabel;
            }
        }

        public override string DisplayName
        {
            get
            {
                return StageLabel;
            }
        }

        // Adds no declarations or dependencies to the rectifier, so this stage places no
        // requirements on scheduler variables.
        public override void UpdateStateVarRectifier(InputRectificationContainer rectifier)
        {

        }

        public override string DisplayStageTypeText
        {
            get
            {
                return "Cancellation Task";
            }
        }

        // Pairs the integer values 0, 1 and 2 with display names. The class attribute refers to
        // this method by name, so renaming it breaks the StimSet dropdown.
        public static List<ValueNamePair> GetStimSet()
        {
            return new List<ValueNamePair>
            {
                new ValueNamePair(0, "Letters"),
                new ValueNamePair(1, "Dogs and Monkeys"),
                new ValueNamePair(2, "Monkeys Only"),
            };
        }
        // Overwrites all eight outputs at once with no checks, so a second call replaces every
        // result from the first.
        public void NotifyStats(int hitCount, int missCount, int falseAlarmCount, int correctRejectionsCount,
            float totalHitAccuracy, double concentrationPerformance, double totalPerformance, double totalPerfectRows)
        {
            CancellationHits = hitCount;
            CancellationMisses = missCount;
            CancellationFalseAlarms = falseAlarmCount;
            CancellationCorrectRejections = correctRejectionsCount;
            TotalHitAccuracy = totalHitAccuracy;
            ConcentrationPerformance = concentrationPerformance;
            TotalPerformance = totalPerformance;
            TotalPerfectRows = totalPerfectRows;
        }

    }
}
