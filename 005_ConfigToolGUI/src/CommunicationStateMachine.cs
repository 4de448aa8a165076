/*
 * A table-driven state machine for the communication link. It starts in Idle, and MoveNext looks
 * up the pair of current state and command in a fixed transition table. It records the previous
 * state, switches to the new one, and then runs any callback registered for that state with
 * SetOnStateAction. A pair missing from the table throws. The callback runs synchronously on the
 * caller's thread after CurrentState has already changed, so it sees the new state.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.Windows;

namespace ConfigToolGUI
{
    internal class CommunicationStateMachine
    {
        /// <summary>
        /// Keyed by state and command pairs; lookups depend on StateTransition's value equality,
        /// because each lookup builds a fresh key object.
        /// </summary>
        private readonly Dictionary<StateTransition, CommunicationState> _transitions;
        private CommunicationState CurrentState { get; set; }
        /// <summary>
        /// The state held before the most recent MoveNext call.
        /// </summary>
        private CommunicationState LastState { get; set; }
        /// <summary>
        /// Holds one action per state; a second registration for the same state replaces the first.
        /// </summary>
        private readonly Dictionary<CommunicationState, Action> _onStateActions = new Dictionary<CommunicationState, Action>();

        /// <summary>
        /// Immutable dictionary key, compared by value so that a newly built pair matches a table
        /// entry with the same fields.
        /// </summary>
        private class StateTransition
        {
            private readonly CommunicationState _currentState;
            private readonly CommunicationCommand _command;
            public StateTransition(CommunicationState currentState, CommunicationCommand command)
            {
                _currentState = currentState;
                _command = command;
            }

            public override int GetHashCode()
            {
                // Equal pairs always produce equal hashes, which Dictionary needs alongside
                // Equals; the order of the two fields does not affect the hash.
                return 17 + 31 * _currentState.GetHashCode() + 31 * _command.GetHashCode();
            }

            public override bool Equals(object obj)
            {
                StateTransition other = obj as StateTransition;
                // The as-cast yields null for any other type, so comparing with a
                // non-StateTransition returns false instead of throwing.
                return other != null && _currentState == other._currentState && _command == other._command;
            }
        }

        public CommunicationStateMachine()
        {
            CurrentState = CommunicationState.Idle;
            LastState = CommunicationState.Idle;

            // Stop is accepted only in Disconnected and leads back to Idle. From Connected, four
            // commands lead to busy states, and each busy state returns to Connected on Connect or
            // drops to Disconnected on Disconnect.
            _transitions = new Dictionary<StateTransition, CommunicationState>
            {
                {new StateTransition(CommunicationState.Idle, CommunicationCommand.Start), CommunicationState.Disconnected},   
                    
                {new StateTransition(CommunicationState.Disconnected, CommunicationCommand.Stop), CommunicationState.Idle},
                {new StateTransition(CommunicationState.Disconnected, CommunicationCommand.Emulate), CommunicationState.Emulated},
                {new StateTransition(CommunicationState.Disconnected, CommunicationCommand.FindPort), CommunicationState.PortFound},            
                
                {new StateTransition(CommunicationState.Emulated, CommunicationCommand.Disconnect), CommunicationState.Disconnected},
                {new StateTransition(CommunicationState.Emulated, CommunicationCommand.FindPort), CommunicationState.PortFound},

                {new StateTransition(CommunicationState.PortFound, CommunicationCommand.Connect), CommunicationState.Connected},
                {new StateTransition(CommunicationState.PortFound, CommunicationCommand.Disconnect), CommunicationState.Disconnected},
                
                {new StateTransition(CommunicationState.Connected, CommunicationCommand.RequestFirst), CommunicationState.FirstRequesting},
                {new StateTransition(CommunicationState.Connected, CommunicationCommand.Send), CommunicationState.Sending},
                {new StateTransition(CommunicationState.Connected, CommunicationCommand.RequestManualy), CommunicationState.ManualRequesting},
                {new StateTransition(CommunicationState.Connected, CommunicationCommand.RequestCyclic), CommunicationState.CyclicRequesting},
                {new StateTransition(CommunicationState.Connected, CommunicationCommand.Disconnect), CommunicationState.Disconnected},

                {new StateTransition(CommunicationState.FirstRequesting, CommunicationCommand.Connect), CommunicationState.Connected},
                {new StateTransition(CommunicationState.FirstRequesting, CommunicationCommand.Disconnect), CommunicationState.Disconnected},

                {new StateTransition(CommunicationState.Sending, CommunicationCommand.Connect), CommunicationState.Connected},
                {new StateTransition(CommunicationState.Sending, CommunicationCommand.Disconnect), CommunicationState.Disconnected},

                {new StateTransition(CommunicationState.ManualRequesting, CommunicationCommand.Connect), CommunicationState.Connected},
                {new StateTransition(CommunicationState.ManualRequesting, CommunicationCommand.Disconnect), CommunicationState.Disconnected},

                {new StateTransition(CommunicationState.CyclicRequesting, CommunicationCommand.Connect), CommunicationState.Connected},
                {new StateTransition(CommunicationState.CyclicRequesting, CommunicationCommand.Disconnect), CommunicationState.Disconnected}
            };
        }

        public void SetOnStateAction(CommunicationState state, Action action)
        {
            _onStateActions[state] = action;
        }

        /// <summary>
        /// Example: in Connected, Send gives Sending; in Sending, a second Send has no entry and
        /// throws.
        /// </summary>
        private CommunicationState GetNext(CommunicationCommand command)
        {
            StateTransition transition = new StateTransition(CurrentState, command);

            CommunicationState nextState;
            if (!_transitions.TryGetValue(transition, out nextState))
            {
                string message = "Invalid transition: " + CurrentState + " ->" + command;
                throw new Exception(message);
            }

            return nextState;
        }

        /// <summary>
        /// LastState is assigned before GetNext runs, so after a command is rejected LastState
        /// equals the unchanged CurrentState.
        /// </summary>
        public CommunicationState MoveNext(CommunicationCommand command)
        {
            LastState = CurrentState;
            CurrentState = GetNext(command);

            // The callback fires on every entry into a state, including a return to Connected from
            // a busy state.
            if (_onStateActions.ContainsKey(CurrentState))
            {
                _onStateActions[CurrentState].Invoke();
            }

            return CurrentState;
        }

        public CommunicationState GetCurrentState()
        {
            return CurrentState;
        }

        public CommunicationState GetLastState()
        {
            return LastState;
        }
    }
}
