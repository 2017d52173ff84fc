/*
 * Defines a battery stage that carries only a configuration object, which is picked from the types
 * listed on BatteryStageConfiguration. The selected object's BatteryStageName feeds the stage's
 * display text, and IsTestable reports false for this stage. ProgressConfigurationOptions is one
 * of the choices.
 */
using RALNOFEN.Parameters;
using RALNOFEN.Scripting;

namespace Stimuli
{
    [PropertyChoiceTitle("Global: Configuration Options", "ConfigurationOptions")]
    [StringFieldDisplay("StageLabel", "Stage Label", "Configuration Options")]
    public class ConfigurationStageInfo : GeneralBatteryStageInfo
    {
        public override string DisplayStageTypeText => "Configuration Options";
        /// <summary>
        /// Uses null-conditional access with a fallback, so the text reads "Configure: None" when
        /// no configuration is chosen or its name is null. With ProgressConfigurationOptions
        /// selected, it reads "Configure: Progress".
        /// </summary>
        public override string DisplayText => $"Configure: {BatteryStageConfiguration?.BatteryStageName ?? "None"}";
        public override string DisplayName => DisplayText;
        /// <summary>
        /// Returns false unconditionally, since the stage holds settings rather than a task.
        /// </summary>
        public override bool IsTestable => false;

        /// <summary>
        /// Lists the types offered for this property. Every entry is a nested or standalone
        /// ConfigurationOptions type that must implement IBatteryStageConfiguration to be
        /// assignable here.
        /// </summary>
        [AppendSelection(typeof(ProgressConfigurationOptions),
                         typeof(SoundLevelDialog.SoundConfigurationOptions),
                         typeof(TrailMakingTaskEngine.ConfigurationOptions),
                         typeof(WordListTaskEngine.ConfigurationOptions),
                         typeof(DrawingTaskEngine.ConfigurationOptions),
                         typeof(QuestionTaskEngine.ConfigurationOptions),
                         typeof(BreakPanelUI.ConfigurationOptions),
                         typeof(QAAQTaskEngine.ConfigurationOptions),
                         typeof(QCCQTaskEngine.ConfigurationOptions),
                         typeof(SpatialReleaseEngine.ConfigurationOptions),
                         typeof(OpenIntervalTaskEngine.ConfigurationOptions),
                         typeof(DigitSequenceEngine.ConfigurationOptions),
                         typeof(YesNoTaskEngine.ConfigurationOptions),
                         typeof(ReadingSpeedTaskEngine.ConfigurationOptions),
                         typeof(Cognitive.MatrixReasoning.MatrixReasoningEngine.ConfigurationOptions),
                         typeof(D2Engine.ConfigurationOptions),
                         typeof(LetterNumberSpanStats.ConfigurationOptions),
                         typeof(Jalvemex.JalveMexBase.ConfigurationOptions),
                         typeof(Cognitive.CorsiBlocks.NeoCorsiBlocksEngine.ConfigurationOptions),
                         typeof(AvdatTaskEngine.ConfigurationOptions),
                         typeof(FlankerEngine.ConfigurationOptions),
                         typeof(RuleSwitchEngine.ConfigurationOptions))]
        public IBatteryStageConfiguration BatteryStageConfiguration { get; set; }
    }
}
