namespace RALNOFEN.StateMachine
{
    /// <summary>
    /// A named state of a <see cref="StateMachine{TBool, TTrigger}"/>. The machine calls
    /// <see cref="OnEnter"/> when it moves into the state, <see cref="OnUpdate"/> on each of its
    /// updates while the state is current, and <see cref="OnExit"/> when it leaves.
    /// </summary>
    public abstract class State
    {
        public string Name { get; }

        // The machine the state was added to; a state fires triggers through it.
        internal object Machine { get; set; }

        protected State(string name)
        {
            Name = name;
        }

        protected internal abstract void OnEnter();

        protected internal abstract void OnExit();

        protected internal virtual void OnUpdate()
        {
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
