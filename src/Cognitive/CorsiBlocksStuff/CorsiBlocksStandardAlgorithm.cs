/*
 * Declares the settings of the standard Corsi Blocks algorithm, one of the types a Corsi Blocks
 * stage's Algorithm property can hold. Each property is bound by key to the IntFieldDisplay
 * attribute with the same key on the class.
 */
using RALNOFEN.Parameters;
using LightJson;

namespace Stimuli
{
	/// <summary>
	/// Shares the trial-count and sequence-length fields with the lives variant, with
	/// SequenceLengthThreshold in place of MaxLives.
	/// </summary>
	[PropertyChoiceTitle("Standard Algorithm", "StandardAlgorithm")]
	[IntFieldDisplay("SequenceLengthThreshold", "Sequence Length Threshold", 5, 2, int.MaxValue)]
	[IntFieldDisplay("MaxTrialsPerSequenceLength", "Max Trials Per Sequence Length", 2, int.MinValue, int.MaxValue)]
	[IntFieldDisplay("MinSequenceLength", "Min Sequence Length", 2, 2, 10)]
	[IntFieldDisplay("MaxSequenceLength", "Max Sequence Length", 10, 2, 10)]
	public class CorsiBlocksStandardAlgorithm : CommonPropertyGroup, ICorsiBlocksAlgorithm
	{
		[DisplayInputField("SequenceLengthThreshold")]
		public int SequenceLengthThreshold { get; set; }
		[DisplayInputField("MaxTrialsPerSequenceLength")]
		public int MaxTrialsPerSequenceLength { get; set; }
		[DisplayInputField("MinSequenceLength")]
		public int MinSequenceLength { get; set; }
		[DisplayInputField("MaxSequenceLength")]
		public int MaxSequenceLength { get; set; }

		/// <summary>
		/// Returns true unconditionally without looking at any field.
		/// </summary>
		public bool IsOnlyNumbersAndCommas()
		{
			return true;
		}
	}
}
