/*
 * Describes a Corsi Blocks stage for the battery editor and for result output. Class attributes
 * declare the editor fields, and properties tagged DisplayInputField or OutputField bind to those
 * fields by matching key strings. The input properties configure the stage: mode, stimulus type,
 * task, score and tutorial flags, and the chosen algorithm. The output properties stay unset until
 * NotifyStats copies a finished run's statistics into them. Each output has a paired ...Key string
 * property tied to the same key through DisplayOutputFieldKey. The static Get...Choices methods,
 * named in the EnumDropdownDisplay attributes, build the dropdown lists.
 */
using System;
using System.Collections.Generic;
using RALNOFEN.Parameters;
using RALNOFEN.Scripting;
using LightJson;
using UnityEngine;
using Cognitive.CorsiBlocks;

namespace Stimuli
{
	// The last argument of each EnumDropdownDisplay matches the name of one of the static choice
	// methods below, so renaming such a method means editing that string here too.
	[PropertyChoiceTitle("Cognitive: Corsi Blocks", "CorsiBlocks")]
    [StringFieldDisplay("StageLabel", "Stage Label", "Corsi Blocks")]
	[EnumDropdownDisplay("CorsiMode",     "Corsi Mode",     0,         "GetCorsiModeChoices")]
	[EnumDropdownDisplay("CorsiStimulusType", "Corsi Stimulus", 0, "GetCorsiStimulusTypeChoices")]
	[EnumDropdownDisplay("CorsiTask", "Corsi Task", 0, "GetCorsiTaskChoices")]
	[BoolDisplay("LivesAlgorithmEnabled", "Enable 'Lives' Algorithm", true)]
	[BoolDisplay("ShowScore", "Show Ending Score", false)]
	[BoolDisplay("EnableTutorial", "Enable Tutorial", true)]
	[StringFieldDisplay("StimulusType", "Stimulus Type Output")]
	[StringFieldDisplay("LongestForwardSequenceLength", "Longest Forward Sequence Length Output")]
	[StringFieldDisplay("LongestReverseSequenceLength", "Longest Reverse Sequence Length Output")]
	[StringFieldDisplay("TotalHits",      "Total Hits Output")]
	[StringFieldDisplay("TotalMisses",    "Total Misses Output")]
	[StringFieldDisplay("TotalNoResponse", "Total No Response Output")]
	[StringFieldDisplay("TotalImperfectSequence", "Total Imperfect Sequence Output")]
    [StringFieldDisplay("NumCorrectResponsesInCorrectSpot", "Num Correct Responses In Correct Spot Output")]
    [StringFieldDisplay("NumCorrectResponsesInWrongSpot", "Num Correct Responses In Wrong Spot Output")]
	[StringFieldDisplay("DistractorHits",   "Distractor Hits Output")]
	[StringFieldDisplay("DistractorMisses", "Distractor Misses Output")]
	[StringFieldDisplay("DistractorNoResponse", "Distractor No Response Output")]
	[StringFieldDisplay("CorsiTaskOutput", "Corsi Task Output")]
	[StringFieldDisplay("TimeStarted", "Time Started Output")]
	public class CorsiBlocksStageInfo : GeneralBatteryStageInfo
	{
		// Receives the dropdown selection, whose integer comes from the enum casts in
		// GetCorsiModeChoices.
		[DisplayInputField("CorsiMode")]
		public CorsiMode CorsiMode { get; set; }
		[DisplayInputField("CorsiStimulusType")]
		public CorsiStimulusType CorsiStimulusType { get; set; }
        [DisplayInputField("CorsiTask")]
        public CorsiTask CorsiTask { get; set; }
		// Holds an instance of one of the three listed algorithm types. Each listed type
		// implements ICorsiBlocksAlgorithm, which is what lets it be assigned here.
		[AppendSelection(typeof(CorsiBlocksLivesAlgorithm),
					     typeof(CorsiBlocksStandardAlgorithm),
						 typeof(CorsiBlocksCustomTrialLength))]
		public ICorsiBlocksAlgorithm Algorithm { get; set; }
        [DisplayInputField("ShowScore")]
        public bool ShowScore { get; set; }
		[DisplayInputField("EnableTutorial")]
		public bool EnableTutorial { get; set; }
		// Output values are filled only by NotifyStats. Enum results are stored as their ToString
		// names, not as their integer values.
		[OutputField("StimulusType")]
		public string StimulusType { get; set; }
		// Each ...Key property pairs with the output of the same key through
		// DisplayOutputFieldKey. This class never sets any of them.
		[DisplayOutputFieldKey("StimulusType")]
		public string StimulusTypeKey { get; set; }
        [OutputField("LongestForwardSequenceLength")]
        public int LongestForwardSequenceLength { get; set; }
		[DisplayOutputFieldKey("LongestForwardSequenceLength")]
		public string LongestForwardSequenceLengthKey { get; set; }
		[OutputField("LongestReverseSequenceLength")]
        public int LongestReverseSequenceLength { get; set; }
		[DisplayOutputFieldKey("LongestReverseSequenceLength")]
		public string LongestReverseSequenceLengthKey { get; set; }
        [OutputField("TotalHits")]
		public int TotalHits { get; set; }
		[DisplayOutputFieldKey("TotalHits")]
		public string TotalHitsKey { get; set; }
		[OutputField("TotalMisses")]
		public int TotalMisses { get; set; }
		[DisplayOutputFieldKey("TotalMisses")]
		public string TotalMissesKey { get; set; }
        [OutputField("TotalNoResponse")]
        public int TotalNoResponse { get; set; }
		[DisplayOutputFieldKey("TotalNoResponse")]
		public string TotalNoResponseKey { get; set; }
        [OutputField("TotalImperfectSequence")]
        public int TotalImperfectSequence { get; set; }
		[DisplayOutputFieldKey("TotalImperfectSequence")]
		public string TotalImperfectSequenceKey { get; set; }
        [OutputField("NumCorrectResponsesInCorrectSpot")]
        public int NumCorrectResponsesInCorrectSpot { get; set; }
        [DisplayOutputFieldKey("NumCorrectResponsesInCorrectSpot")]
        public string NumCorrectResponsesInCorrectSpotKey { get; set; }
        [OutputField("NumCorrectResponsesInWrongSpot")]
        public int NumCorrectResponsesInWrongSpot { get; set; }
        [DisplayOutputFieldKey("NumCorrectResponsesInWrongSpot")]
        public string NumCorrectResponsesInWrongSpotKey { get; set; }
        [OutputField("DistractorHits")]
        public int DistractorHits { get; set; }
		[DisplayOutputFieldKey("DistractorHits")]
		public string DistractorHitsKey { get; set; }
		[OutputField("DistractorMisses")]
        public int DistractorMisses { get; set; }
		[DisplayOutputFieldKey("DistractorMisses")]
		public string DistractorMissesKey { get; set; }
		[OutputField("DistractorNoResponse")]
        public int DistractorNoResponse { get; set; }
		[DisplayOutputFieldKey("DistractorNoResponse")]
		public string DistractorNoResponseKey { get; set; }
		[OutputField("CorsiTaskOutput")]
		public string CorsiTaskOutput { get; set; }
		[DisplayOutputFieldKey("CorsiTaskOutput")]
		public string CorsiTaskOutputKey { get; set; }
		// Stored exactly as passed to NotifyStats; its unit and origin are decided by the caller.
		[OutputField("TimeStarted")]
		public double TimeStarted { get; set; }
		[DisplayOutputFieldKey("TimeStarted")]
		public string TimeStartedKey { get; set; }

		// The stage type text is fixed, while both DisplayText and DisplayName follow the
		// inherited StageLabel, so relabelling the stage changes both.
		public override string DisplayStageTypeText => "Corsi Blocks";
        public override string DisplayText => StageLabel;
        public override string DisplayName => StageLabel;

		// Overwrites every output property in one call, with no checks and no accumulation; a
		// second call keeps only the second set of values. Parameters map one-to-one, by name,
		// onto the output properties. Both enums go through ToString, so CorsiTask.SimpleCorsi is
		// stored as "SimpleCorsi", and an undefined enum value would be stored as its number.
		public void NotifyStats(CorsiStimulusType stimulusType, int longestForwardSequenceLength, int longestReverseSequenceLength, int totalHits, int totalMisses, int totalNoResponse, int totalImperfectSequence, int numCorrectResponsesInCorrectSpot, int numCorrectResponsesInWrongSpot, int distractorHits, int distractorMisses, int distractorNoResponse, CorsiTask corsiTask, double timeStarted)
		{
            StimulusType = stimulusType.ToString();
			LongestForwardSequenceLength = longestForwardSequenceLength;
			LongestReverseSequenceLength = longestReverseSequenceLength;
            TotalHits = totalHits;
			TotalMisses = totalMisses;
			TotalNoResponse = totalNoResponse;
			TotalImperfectSequence = totalImperfectSequence;
			NumCorrectResponsesInCorrectSpot = numCorrectResponsesInCorrectSpot;
			NumCorrectResponsesInWrongSpot = numCorrectResponsesInWrongSpot;
			DistractorHits = distractorHits;
			DistractorMisses = distractorMisses;
			DistractorNoResponse = distractorNoResponse;
			CorsiTaskOutput = corsiTask.ToString();
			TimeStarted = timeStarted;
		}

		// The labels differ from the member names: Basic is shown as "Forward" and BasicBackwards
		// as "Backward".
		public static List<ValueNamePair> GetCorsiModeChoices()
		{
			// Each pair stores the enum member cast to int, so the integer the dropdown returns
			// converts back to the same CorsiMode member.
			return new List<ValueNamePair>
			{
				new ValueNamePair((int)CorsiMode.Full, "Full"),
				new ValueNamePair((int)CorsiMode.Basic, "Forward"),
				new ValueNamePair((int)CorsiMode.BasicBackwards, "Backward"),
			};
		}

		// Offers all four stimulus types with spaced labels. The StimulusType output records the
		// member name instead, such as "DogsAndMonkeys", not "Dogs And Monkeys".
		public static List<ValueNamePair> GetCorsiStimulusTypeChoices()
		{
			return new List<ValueNamePair>
			{
				new ValueNamePair((int)CorsiStimulusType.Blocks, "Blocks"),
				new ValueNamePair((int)CorsiStimulusType.Gophers, "Gophers"),
				new ValueNamePair((int)CorsiStimulusType.DogsAndMonkeys, "Dogs And Monkeys"),
				new ValueNamePair((int)CorsiStimulusType.DogsAndGophers, "Dogs And Gophers"),
			};
		}

		// The labels drop the Corsi suffix, while CorsiTaskOutput records the full member name,
		// for example "ComplexCorsi" for the label "Complex".
		public static List<ValueNamePair> GetCorsiTaskChoices()
		{
			return new List<ValueNamePair>
			{
				new ValueNamePair((int)CorsiTask.SimpleCorsi, "Simple"),
				new ValueNamePair((int)CorsiTask.ComplexCorsi, "Complex"),
				new ValueNamePair((int)CorsiTask.SequencingCorsi, "Sequencing"),
			};
		}
    }
}
