/*
 * Wraps a single battery stage choice for the new-stage editor: Stage holds one of the listed
 * stage types. Reset rebuilds Stage as a new group, and PopulateFrom fills it from an existing
 * stage's serialized data. Both methods find the Stage property through reflection by its literal
 * name, so renaming it makes GetProperty return null.
 */
using ACT.Drawing;
using ACT.Question;
using ACT.TrailMaking;
using ACT.WordList;
using RALNOFEN.Parameters;

namespace Stimuli
{
    [PropertyGroupTitle("New Battery Stage", "")]
    [PropertyChoiceTitle("Custom", "")]
    public class CreateNewBatteryStageInfo : CommonPropertyGroup
    {
        /// <summary>
        /// The listed types include the general battery stages such as Dogs and Monkeys, Flanker,
        /// both contour stages and ER40. They also include types from the PL and Pod namespaces and
        /// the word list, trail making, drawing and question stages.
        /// </summary>
        [AppendSelection(typeof(NewAssessmentStageInfo),
            typeof(PL.NewPLAssessmentStageInfo),
            typeof(Pod.CreateNewPodStageInfo),
            typeof(AddSharedAssessmentStageInfo),
            typeof(CloneBatteryStageInfo),
            typeof(SubBatteryStageInfo),
            typeof(ServerBatteryStageInfo),
            typeof(ConditionalSubBatteryStageInfo),
            typeof(InstructionsStageInfo),
            typeof(SurveyStageInfo),
            typeof(InputStageInfo),
            typeof(ScriptStageInfo),
            typeof(BreakStageInfo),
            typeof(ReportStageInfo),
            typeof(ConfigurationStageInfo),
            typeof(IncrementProgressStageInfo),
            typeof(TrailMakingInstructionsStageInfo),
            typeof(TrailMakingDemonstrationStageInfo),
            typeof(TrailMakingTaskStageInfo),
            typeof(WordListInstructionsStageInfo),
            typeof(WordListShowWordsStageInfo),
            typeof(WordListRecallStageInfo),
            typeof(WordListRecognitionStageInfo),
            typeof(WordListPlayAudioStageInfo),
            typeof(WordListWordPairStageInfo),
            typeof(WordListWordPairRecallStageInfo),
            typeof(WordListBostonImagesStageInfo),
            typeof(WordListMultipleChoiceStageInfo),
            typeof(DrawingInstructionsStageInfo),
            typeof(DrawingCopyStageInfo),
            typeof(DrawingFreehandStageInfo),
            typeof(QuestionSingleStageInfo),
            typeof(QuestionMultiStageInfo),
            typeof(DogsAndMonkeysStageInfo),
            typeof(CorsiBlocksStageInfo),
            typeof(MatrixReasoningStageInfo),
            typeof(PipesStageInfo),
            typeof(SpaceRaceStageInfo),
            typeof(SpaceRaceTutorialStageInfo),
            typeof(AvdatStageInfo),
            typeof(ReadingSpeedStageInfo),
            typeof(CancellationTaskStageInfo),
            typeof(LetterNumberStageInfo),
            typeof(FlankerStageInfo),
            typeof(NBackStageInfo),
            typeof(RuleSwitchStageInfo),
            typeof(PasatPlusStageInfo),
            typeof(PasatPlusTrainingStageInfo),
            typeof(MagnitudeComparisonTaskStageInfo),
            typeof(NumberLineTaskStageInfo),
            typeof(RunningSpanTaskStageInfo),
            typeof(NumericalStroopTaskStageInfo),
            typeof(GaborContourTaskStageInfo),
            typeof(GaborContourTutorialStageInfo),
            typeof(ER40StageInfo),
            typeof(AmbientNoiseStageInfo),
            typeof(KBStageInfo))
        ]
        public BatteryStageInfo Stage { get; set; }

        public void Reset()
        {
            // Starts Stage from a new internal group, whereas PopulateFrom starts it from an
            // existing stage; both act on the same property.
            this.ConstructNewInternalPropertyGroup(GetType().GetProperty("Stage"));
        }

        public void PopulateFrom(BatteryStageUIInfo info)
        {
            // info and info.StageInfo must be non-null, as both are dereferenced. The stage's
            // serialized data, not the StageInfo object, is what gets passed in.
            this.DeserializeInternalPropertyGroup(GetType().GetProperty("Stage"),
                info.StageInfo.Internal_GetSerializedData());
        }
    }
}
