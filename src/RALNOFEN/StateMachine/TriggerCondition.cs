using System;

namespace RALNOFEN.StateMachine
{
    /// <summary>
    /// A transition condition that holds when its trigger has been fired.
    /// Made by <see cref="StateMachine{TBool, TTrigger}.CreateTriggerCondition"/>.
    /// </summary>
    public sealed class TriggerCondition<TTrigger>
        where TTrigger : Enum
    {
        public TTrigger Trigger { get; }

        internal TriggerCondition(TTrigger trigger)
        {
            Trigger = trigger;
        }
    }
}
