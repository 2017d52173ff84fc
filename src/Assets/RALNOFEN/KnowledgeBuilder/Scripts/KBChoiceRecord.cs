/*
 * Holds one answer option: the label shown beside it and its text.
 */
using RALNOFEN.IO;
using KnowledgeBuilder;
using UnityEngine;

namespace KnowledgeBuilder
{
	public class KBChoiceRecord : KBGeneralTask.DataSource.ITaskDataSourceRecord
	{
		public string choiceIndexLabel;

		public string choiceText;
	}
}
