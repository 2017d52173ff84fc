/*
 * Response result whose selectedChoice is the zero-based index of the tapped button.
 */
using KnowledgeBuilder;
using UnityEngine;

namespace KnowledgeBuilder
{
	public class KBResponseOutput : KBGeneralTask.Response.GeneralResponseOutput
	{
		public int selectedChoice;
	}
}
