using System;
using System.Collections.Generic;
using UnityEngine;

namespace RALNOFEN.StateMachine
{
    /// <summary>
    /// A finite state machine driven by triggers. Transitions go from one state to another (or
    /// back into the same state) when their trigger fires; leaving a state runs its exit action and
    /// entering one runs its enter action. <typeparamref name="TBool"/> names the machine's bool
    /// inputs; the engines declare it but steer the machine with triggers only.
    /// </summary>
    /// <remarks>
    /// A fired trigger is checked against the transitions of the current state, in the order they
    /// were added, and then dropped, whether or not it moved the machine. A trigger fired while
    /// the machine is entering or leaving a state (say from an enter action) waits until that
    /// change is complete and is then checked against the new state.
    /// </remarks>
    public class StateMachine<TBool, TTrigger> : ITriggerTarget<TTrigger>
        where TBool : Enum
        where TTrigger : Enum
    {
        private readonly bool verbose;
        private readonly Dictionary<State, List<KeyValuePair<TTrigger, State>>> transitions =
            new Dictionary<State, List<KeyValuePair<TTrigger, State>>>();
        private readonly List<TTrigger> pendingTriggers = new List<TTrigger>();

        private State entryState;
        private bool running;
        private bool changingState;

        /// <summary>The state the machine is in, or null before <see cref="Start"/> and after <see cref="Reset"/>.</summary>
        public State CurrentState { get; private set; }

        public StateMachine()
            : this(false)
        {
        }

        /// <param name="verbose">Log each transition and each trigger that matched no transition.</param>
        public StateMachine(bool verbose)
        {
            this.verbose = verbose;
        }

        /// <summary>Adds the state the machine enters on <see cref="Start"/>.</summary>
        public void AddEntryState(State state)
        {
            AddState(state);
            entryState = state;
        }

        public void AddState(State state)
        {
            if (state == null)
            {
                throw new ArgumentNullException(nameof(state));
            }

            if (transitions.ContainsKey(state))
            {
                return;
            }

            foreach (State other in transitions.Keys)
            {
                if (other.Name == state.Name)
                {
                    throw new ArgumentException($"The machine already has a state named \"{state.Name}\".", nameof(state));
                }
            }

            transitions.Add(state, new List<KeyValuePair<TTrigger, State>>());
            state.Machine = this;
        }

        public TriggerCondition<TTrigger> CreateTriggerCondition(TTrigger trigger)
        {
            return new TriggerCondition<TTrigger>(trigger);
        }

        /// <summary>Lets <paramref name="condition"/>'s trigger move the machine from <paramref name="from"/> to <paramref name="to"/>.</summary>
        public void AddTransition(State from, State to, TriggerCondition<TTrigger> condition)
        {
            if (condition == null)
            {
                throw new ArgumentNullException(nameof(condition));
            }

            if (from == null || !transitions.ContainsKey(from))
            {
                throw new ArgumentException($"Transition from a state the machine does not have: {from?.Name}", nameof(from));
            }

            if (to == null || !transitions.ContainsKey(to))
            {
                throw new ArgumentException($"Transition to a state the machine does not have: {to?.Name}", nameof(to));
            }

            transitions[from].Add(new KeyValuePair<TTrigger, State>(condition.Trigger, to));
        }

        /// <summary>Enters the entry state. Does nothing if the machine is already running.</summary>
        public void Start()
        {
            if (running)
            {
                return;
            }

            if (entryState == null)
            {
                throw new InvalidOperationException("The state machine has no entry state.");
            }

            running = true;
            pendingTriggers.Clear();
            ChangeState(entryState);
            ProcessTriggers();
        }

        /// <summary>Runs the current state's update action.</summary>
        public void Update()
        {
            if (!running || CurrentState == null)
            {
                return;
            }

            CurrentState.OnUpdate();
        }

        /// <summary>Fires <paramref name="trigger"/>: the transition it selects from the current state happens now.</summary>
        public void ActivateTriggerImmediate(TTrigger trigger)
        {
            if (!running)
            {
                if (verbose)
                {
                    Debug.Log($"StateMachine: trigger {trigger} ignored, the machine is not running.");
                }

                return;
            }

            pendingTriggers.Add(trigger);
            if (!changingState)
            {
                ProcessTriggers();
            }
        }

        /// <summary>
        /// Stops the machine and forgets its current state and any waiting trigger; <see cref="Start"/>
        /// enters the entry state again.
        /// </summary>
        /// <param name="exitCurrentState">Run the current state's exit action first.</param>
        public void Reset(bool exitCurrentState)
        {
            if (running && exitCurrentState && CurrentState != null)
            {
                changingState = true;
                try
                {
                    CurrentState.OnExit();
                }
                finally
                {
                    changingState = false;
                }
            }

            running = false;
            CurrentState = null;
            pendingTriggers.Clear();
        }

        private void ProcessTriggers()
        {
            while (running && pendingTriggers.Count > 0)
            {
                State target = null;
                foreach (KeyValuePair<TTrigger, State> transition in transitions[CurrentState])
                {
                    if (pendingTriggers.Contains(transition.Key))
                    {
                        target = transition.Value;
                        break;
                    }
                }

                if (target == null && verbose)
                {
                    Debug.Log($"StateMachine: no transition from \"{CurrentState.Name}\" on {string.Join(", ", pendingTriggers)}.");
                }

                pendingTriggers.Clear();
                if (target == null)
                {
                    return;
                }

                ChangeState(target);
            }
        }

        private void ChangeState(State target)
        {
            changingState = true;
            try
            {
                if (CurrentState != null)
                {
                    CurrentState.OnExit();
                }

                if (verbose)
                {
                    Debug.Log($"StateMachine: \"{CurrentState?.Name ?? "(start)"}\" -> \"{target.Name}\"");
                }

                CurrentState = target;
                target.OnEnter();
            }
            finally
            {
                changingState = false;
            }
        }
    }
}
