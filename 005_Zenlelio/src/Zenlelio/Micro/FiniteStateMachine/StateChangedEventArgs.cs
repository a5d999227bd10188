/*
 * Event data holding the names of the state left and the state entered on a transition.
 */
using System;

namespace Zenlelio.Micro.FiniteStateMachine
{
    public class StateChangedEventArgs : EventArgs
    {
        public StateChangedEventArgs(string oldState, string newState)
        {
            OldState = oldState;
            NewState = newState;
        }

        public string OldState { get; private set; }
        public string NewState { get; private set; }
    }
}
