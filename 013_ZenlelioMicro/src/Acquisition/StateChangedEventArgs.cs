/*
 * Carries the names of the previous and the new state for IFsm.StateChanged; both are plain
 * strings set once in the constructor and read-only afterwards.
 */
using System;

namespace Zenlelio.Micro.Acquisition
{
  /// <summary>
  /// A class that holds data about a state change.
  /// </summary>
  public class StateChangedEventArgs : EventArgs
  {
    /// <summary>
    /// Initializes a new instance of the StateChangedEventArgs class.
    /// </summary>
    /// <param name="oldState">The state before the state change.</param>
    /// <param name="newState">The state after the state change.</param>
    public StateChangedEventArgs(string oldState, string newState)
    {
      this.OldState = oldState;
      this.NewState = newState;
    }

    /// <summary>
    /// The state before the state change.
    /// </summary>
    public string OldState
    {
      get;
      private set;
    }

    /// <summary>
    /// The state after the statechange.
    /// </summary>
    public string NewState
    {
      get;
      private set;
    }
  } // StateChangedEventArgs
} // Zenlelio.Micro.Acquisition
