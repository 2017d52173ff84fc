/*
 * Carries the ordered choices that KBChoices writes into its buttons by position.
 */
using System.Collections.Generic;

namespace KnowledgeBuilder
{
	public class KBChoicesConfig : KBGeneralTask.IGeneralAffordanceConfig
	{
		public List<KBChoiceRecord> choices;
	}
}
