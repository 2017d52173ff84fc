/*
 * Declares the editable settings of a lives-based Corsi Blocks algorithm as one selectable
 * property group. Each DisplayInputField property is bound by its key string to the
 * IntFieldDisplay attribute with the same key on the class, so a key must be changed in both
 * places together.
 */
using RALNOFEN.Parameters;
using LightJson;

namespace Stimuli
{
	[PropertyChoiceTitle("Lives Algorithm", "LivesAlgorithm")]
	[IntFieldDisplay("MaxLives", "Max Lives", 2, 1, int.MaxValue)]
	[IntFieldDisplay("MaxTrialsPerSequenceLength", "Max Trials Per Sequence Length", 2, int.MinValue, int.MaxValue)]
	[IntFieldDisplay("MinSequenceLength", "Min Sequence Length", 2, 2, 10)]
	[IntFieldDisplay("MaxSequenceLength", "Max Sequence Length", 10, 2, 10)]
	public class CorsiBlocksLivesAlgorithm : CommonPropertyGroup, ICorsiBlocksAlgorithm
	{
		[DisplayInputField("MaxLives")]
		public int MaxLives { get; set; }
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
