/*
 * Empty base type used as the stimulus config in trial configs.
 */
using UnityEngine;

namespace KBGeneralTask.Presenter
{
    public class IGeneralStimulusConfig
    {
    }

}
