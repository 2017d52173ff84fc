using System;

namespace RALNOFEN.StateMachine
{
    /// <summary>
    /// A state that runs the given actions on entering and exiting (either may be null).
    /// </summary>
    public class LambdaState : State
    {
        private readonly Action onEnter;
        private readonly Action onExit;

        public LambdaState(string name, Action onEnter, Action onExit = null)
            : base(name)
        {
            this.onEnter = onEnter;
            this.onExit = onExit;
        }

        protected internal override void OnEnter()
        {
            onEnter?.Invoke();
        }

        protected internal override void OnExit()
        {
            onExit?.Invoke();
        }
    }
}
