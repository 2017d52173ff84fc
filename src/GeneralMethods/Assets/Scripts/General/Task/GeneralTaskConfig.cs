/*
 * Empty task config, which the base controller's Configure ignores.
 */
using UnityEngine;

namespace GeneralTask.Task
{
	public class GeneralTaskConfig : IGeneralTaskConfig
	{

	}
}
