/*
 * Holds one question: its choices, prompt, fact text, the zero-based index of the correct choice,
 * and its index within its level.
 */
using System.Collections.Generic;
using UnityEngine.UI;

namespace KnowledgeBuilder
{
	public class KBTrialRecord : KBGeneralTask.DataSource.ITaskDataSourceRecord
	{
		public List<KBChoiceRecord> choices;

		public KBPromptRecord prompt;

		public KBImageRecord image;

		public string info;

		public int correctChoice;

		public int difficulty;

		public int questionIndex;
	}
}
