using System;

namespace RALNOFEN.StateMachine
{
    /// <summary>
    /// What a state sees of its machine: a place to fire triggers.
    /// </summary>
    internal interface ITriggerTarget<TTrigger>
        where TTrigger : Enum
    {
        void ActivateTriggerImmediate(TTrigger trigger);
    }
}
