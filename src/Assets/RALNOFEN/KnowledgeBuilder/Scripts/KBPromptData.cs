/*
 * Parsed prompt fields; a null imageName means no picture, and topicID selects the background
 * colour.
 */
using RALNOFEN.IO;
using KnowledgeBuilder;
using UnityEngine;

namespace KnowledgeBuilder
{
	public class KBPromptRecord : KBGeneralTask.DataSource.ITaskDataSourceRecord
	{
		public string promptText;

		public string promptTopicText;

		public string imageName;

		public int topicID;
	}
}
