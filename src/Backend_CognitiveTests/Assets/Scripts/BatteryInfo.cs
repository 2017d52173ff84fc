/*
 * Models a test battery: a name, a description, an ordered list of stage definitions of many
 * kinds, and the folder it belongs to. A battery is built either by deserializing JSON or from a
 * name plus stages. Each stage added is copied through serialization, so the battery holds its own
 * instances rather than the caller's. Whole-battery clones also round-trip through JSON and can
 * optionally swap shared assessment stages for local copies. Single stages are copied through the
 * static CreateStageClone, which other stage types also call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using LightJson;
using LightJson.Serialization;
using UnityEngine;

using Convert = System.Convert;

using RALNOFEN.Scripting;
using RALNOFEN.Parameters;
using RALNOFEN.Parameters.Exceptions;

// New namespace for int pltype
using Stimuli.PL;

// Neuropsychological tests.
using ACT.Question;
using ACT.Drawing;
using ACT.TrailMaking;
using ACT.WordList;

// ExPrESS Suite imports

// Kinematic Battery

namespace Stimuli
{
    [PropertyGroupTitle("Battery", "")]
    [PropertyChoiceTitle("Custom")]
    [StringFieldDisplay("Name", "Battery Name", "")]
    [MultiLineStringFieldDisplay("Description", "Battery Description", "")]
	public class BatteryInfo : CommonPropertyGroup
    {

		/// <summary>
		/// The complete file path where this battery has been saved/will be saved, including file name. Ends without a file sep.
		/// </summary>
		public string filePath = "";


		[DisplayInputField("Name")]
        public string Name { get; set; }

        [DisplayInputField("Description")]
        public string Description { get; set; }

        /// <summary>
        /// Holds stages of different concrete types in run order. The AppendAddition attribute
        /// lists the stage types that belong in this list.
        /// </summary>
        [PropertyGroupList("Stages", true)]
        [AppendAddition(typeof(LocalAssessmentStageInfo), typeof(SharedAssessmentStageInfo),
            typeof(SubBatteryStageInfo), typeof(ConditionalSubBatteryStageInfo), typeof(ServerBatteryStageInfo),
            typeof(InstructionsStageInfo), typeof(SurveyStageInfo),  
            typeof(InputStageInfo), typeof(ScriptStageInfo),
            typeof(BreakStageInfo), typeof(ReportStageInfo), typeof(ConfigurationStageInfo), typeof(IncrementProgressStageInfo),
            typeof(DogsAndMonkeysStageInfo), typeof(CorsiBlocksStageInfo), typeof(MatrixReasoningStageInfo),
            typeof(VisualizationStageInfo),
            typeof(TrailMakingInstructionsStageInfo), typeof(TrailMakingDemonstrationStageInfo), typeof(TrailMakingTaskStageInfo),
            typeof(WordListInstructionsStageInfo), typeof(WordListShowWordsStageInfo), typeof(WordListRecallStageInfo),
            typeof(WordListRecognitionStageInfo), typeof(WordListPlayAudioStageInfo), typeof(WordListWordPairStageInfo),
            typeof(WordListWordPairRecallStageInfo), typeof(WordListBostonImagesStageInfo), typeof(WordListMultipleChoiceStageInfo), 
            typeof(DrawingInstructionsStageInfo), typeof(DrawingCopyStageInfo), typeof(DrawingFreehandStageInfo),
            typeof(QuestionSingleStageInfo), typeof(QuestionMultiStageInfo),
            typeof(AvdatStageInfo), typeof(ReadingSpeedStageInfo),
            typeof(PipesStageInfo), typeof(SpaceRaceStageInfo), typeof(SpaceRaceTutorialStageInfo), typeof(CancellationTaskStageInfo), typeof(LetterNumberStageInfo), typeof(FlankerStageInfo), typeof(NBackStageInfo), typeof(RuleSwitchStageInfo),
            typeof(LocalPLAssessmentStageInfo), typeof(Stimuli.Pod.PodInitializationStageInfo), typeof(Stimuli.Pod.PodYesNoStageInfo), typeof(Stimuli.Pod.PodOpenIntervalStageInfo), typeof(Stimuli.Pod.PodCustomSelectionStageInfo),
            typeof(PasatPlusStageInfo), typeof(PasatPlusTrainingStageInfo),
            typeof(MagnitudeComparisonTaskStageInfo), typeof(NumberLineTaskStageInfo), typeof(RunningSpanTaskStageInfo), typeof(NumericalStroopTaskStageInfo),
            typeof(GaborContourTaskStageInfo), typeof(GaborContourTutorialStageInfo),
            typeof(ER40StageInfo),
            typeof(AmbientNoiseStageInfo),
            typeof(KBStageInfo)
            )]
        public List<BatteryStageInfo> Stages { get; set; }

        /// <summary>
        /// Reads Stages directly, so it is only usable once Stages has been populated by
        /// deserialization or by the name-based constructors.
        /// </summary>
        public int StageCount
        {
            get
            {
                return Stages.Count;
            }
        }

        /// <summary>
        /// Plain public field, set by the JSON constructor after deserialization and passed as
        /// Custom for every Clone result.
        /// </summary>
        public Serialization.BatteryFolder batteryFolder;

        public BatteryInfo()
        {

        }

        /// <summary>
        /// Deserialize runs first so that every serialized property, including Stages, is in place
        /// before the folder is recorded.
        /// </summary>
        public BatteryInfo(JsonObject batteryData, Serialization.BatteryFolder batteryFolder)
        {
            this.Deserialize(batteryData);
            this.batteryFolder = batteryFolder;
        }

        public BatteryInfo(string name)
        {
            this.Name = name;
            // BuildPartialPropertyGroup is called before any AddClone, because AddClone passes
            // this.Stages as the list to fill.
            this.BuildPartialPropertyGroup();
        }

        public BatteryInfo(string name, string description, IEnumerable<BatteryStageInfo> stageInfo)
        {
            this.Name = name;
            this.Description = description;
            this.BuildPartialPropertyGroup();
            // Each supplied stage is serialized and rebuilt, so later edits to the caller's
            // objects do not reach this battery.
            foreach (BatteryStageInfo stage in stageInfo)
            {
                this.AddClone(stage);
            }
        }

        public BatteryInfo(string name, BatteryStageInfo stageInfo)
        {
            this.Name = name;
            this.BuildPartialPropertyGroup();
            this.AddClone(stageInfo);
        }

        /// <summary>
        /// Creates a clone of this battery, checking for cloned Assessments if forceLocal is true.
        /// </summary>
        public BatteryInfo Clone(string newName, bool forceLocal = false)
        {
            // A serialize/deserialize round trip gives a copy that shares no stage objects with
            // this battery.
            JsonObject jsonBattery = this.Serialize();
            // newName must be non-null; the surrounding whitespace is trimmed, so " Memory " is
            // stored as "Memory".
            jsonBattery["Name"] = newName.Trim();
            BatteryInfo newInfo = new BatteryInfo(jsonBattery, Serialization.BatteryFolder.Custom);
            if (forceLocal)
            {
                for (int i = 0; i < newInfo.Stages.Count; i++)
                {
                    // Only SharedAssessmentStageInfo entries are replaced; every other stage keeps
                    // its deserialized copy and its position. For example, [Shared, Break] becomes
                    // [Local(copy), Break].
                    if (newInfo.Stages[i] is SharedAssessmentStageInfo)
                    {
                        SharedAssessmentStageInfo stageInfo = (SharedAssessmentStageInfo)(newInfo.Stages[i]);
                        // The assessment itself is cloned, so the new local stage does not share
                        // it with the source.
                        newInfo.Stages[i] = new LocalAssessmentStageInfo(stageInfo.GetAssessment().Clone());
                        // The replacement is built outside deserialization, so it is linked to the
                        // new battery explicitly.
                        newInfo.Stages[i].SetParent(newInfo);
                    }
                }
            }

            return newInfo;
        }

        public List<BatteryStageInfo> GetStagesListDeepClone()
        {
            // Order is preserved; item i of the result is a copy of Stages[i].
            return this.Stages.Select(CreateStageClone).ToList();
        }

        /// <summary>
        /// Similar to GetStagesListDeepClone, however will return null for an out of bounds index. Note that index must use a Physical Index.
        /// </summary>
        public BatteryStageInfo GetOrphanedStageClone(int index)
        {
            // With 3 stages, indices 0 to 2 return a copy, while -1 or 3 return null instead of
            // throwing.
            if (index < 0 || index >= this.Stages.Count)
            {
                return null;
            }

            return CreateStageClone(this.Stages[index]);
        }

        public static BatteryStageInfo CreateStageClone(BatteryStageInfo stage)
        {
            // The Stages property metadata is passed so the clone is produced as an item of that
            // list without being attached to any battery.
            return stage.CloneOrphanListItem(typeof(BatteryInfo).GetProperty(nameof(BatteryInfo.Stages))) as BatteryStageInfo;
        }

        public void AddClone(BatteryStageInfo batteryStageInfo)
        {
            // The stage is serialized and then deserialized as a new Stages item, so the stored
            // object is rebuilt from JSON rather than being the passed instance.
            this.DeserializeListItem(
                this.GetType().GetProperty(nameof(BatteryInfo.Stages)),
                this.Stages,
                batteryStageInfo.Serialize());
        }
    }
}
