/*
 * Empty base type for task configs.
 */
using UnityEngine;

namespace KBGeneralTask.Task
{
    public class GeneralTaskConfig : IGeneralTaskConfig
    {
    }

}
