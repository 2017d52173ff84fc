using System;

namespace RALNOFEN.StateMachine
{
    /// <summary>
    /// A state that runs the given actions on entering and exiting, and its update action on
    /// each update of the machine while it is the current state (any of them may be null).
    /// </summary>
    public class UpdatingLambdaState : LambdaState
    {
        private readonly Action onUpdate;

        public UpdatingLambdaState(string name, Action onEnter, Action onExit, Action onUpdate)
            : base(name, onEnter, onExit)
        {
            this.onUpdate = onUpdate;
        }

        protected internal override void OnUpdate()
        {
            onUpdate?.Invoke();
        }
    }
}
