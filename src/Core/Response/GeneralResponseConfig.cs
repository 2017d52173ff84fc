/*
 * Empty base type for response configs.
 */
using UnityEngine;

namespace KBGeneralTask.Response
{
    public class GeneralResponseConfig : IGeneralResponseConfig
    {
    }

}
