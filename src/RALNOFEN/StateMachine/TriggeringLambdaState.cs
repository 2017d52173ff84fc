using System;

namespace RALNOFEN.StateMachine
{
    /// <summary>
    /// A state whose enter action returns a trigger, which is fired on the machine as soon as
    /// the state has been entered; the transition it selects follows at once. A null trigger fires nothing.
    /// </summary>
    public class TriggeringLambdaState<TTrigger> : State
        where TTrigger : struct, Enum
    {
        private readonly Func<TTrigger?> onEnter;
        private readonly Action onExit;

        public TriggeringLambdaState(string name, Func<TTrigger?> onEnter, Action onExit = null)
            : base(name)
        {
            this.onEnter = onEnter ?? throw new ArgumentNullException(nameof(onEnter));
            this.onExit = onExit;
        }

        protected internal override void OnEnter()
        {
            TTrigger? trigger = onEnter();
            if (trigger == null)
            {
                return;
            }
            if (!(Machine is ITriggerTarget<TTrigger> target))
            {
                throw new InvalidOperationException(
                    $"State \"{Name}\" fires {typeof(TTrigger).Name} triggers but its machine does not take them.");
            }

            target.ActivateTriggerImmediate(trigger.Value);
        }

        protected internal override void OnExit()
        {
            onExit?.Invoke();
        }
    }
}
