/*
 * Declares the contract of a state machine over data of type T. States are addressed by name, and
 * transitions between named states are added with an event, an optional condition and an optional
 * expected result. The machine is driven by Start, Trigger and DoAction. State<T> uses this
 * contract for its child machines: it starts them, triggers them with each event, runs their do
 * actions and reads CurrentState.
 */
using System;

namespace Zenlelio.Micro.Acquisition
{
  /// <summary>
  /// Represents a finite state machine.
  /// </summary>
  /// <typeparam name="T">The type of the data used by this state machine.</typeparam>
  public interface IFsm<T> where T : class
  {
    #region Events
    /// <summary>
    /// Raised when the state machine has changed its state.
    /// </summary>
    event EventHandler<StateChangedEventArgs> StateChanged;
    #endregion // Events

    #region Properties
    /// <summary>
    /// The name of the current state.
    /// </summary>
    string CurrentState
    {
      // State.Trigger drops a child machine as soon as this returns "FinalState", so that exact
      // name marks completion.
      get;
    }

    /// <summary>
    /// The <see cref="IState"/> of the state machine.
    /// </summary>
    /// <param name="stateName">The name of the state.</param>
    /// <returns>The state.</returns>
    IState<T> this[string stateName]
    {
      // Returns the state as IState, so callers can attach entry, exit and do actions and child
      // machines after the state exists.
      get;
    }
    #endregion // Properties

    #region Methods
    /// <summary>
    /// Triggers an event.
    /// </summary>
    /// <param name="evnt">The event to trigger.</param>
    /// <param name="data">The data to pass.</param>
    /// <returns>True if the event caused a state change, false if no transition was triggered, null for start and finish transitions.</returns>
    bool? Trigger(FsmEvent evnt, T data);

    /// <summary>
    /// Execute the Do-transition operations of the active state.
    /// </summary>
    /// <param name="data">The data to pass on.</param>
    void DoAction(T data);

    /// <summary>
    /// Start the state machine.
    /// </summary>
    /// <param name="data">The data to pass on.</param>
    void Start(T data);

    /// <summary>
    /// Adds a transition to another state.
    /// </summary>
    /// <param name="currentState">The name of the state in which this transition is in.</param>
    /// <param name="evnt">The event that triggers the transition.</param>
    /// <param name="condition">The condition which needs to apply for the transition.</param>
    /// <param name="nextState">The name of the new state.</param>
    void AddTransition(string currentState, FsmEvent evnt, ConditionHandler<T> condition, string nextState);

    /// <summary>
    /// Adds a transition to another state.
    /// </summary>
    /// <param name="currentState">The name of the state in which this transition is in.</param>
    /// <param name="evnt">The event that triggers the transition.</param>
    /// <param name="condition">The condition which needs to apply for the transition.</param>
    /// <param name="expectedResult">The result of the condition which should hold.</param>
    /// <param name="nextState">The name of the new state.</param>
    void AddTransition(string currentState, FsmEvent evnt, ConditionHandler<T> condition, bool expectedResult, string nextState);
    #endregion // Methods
  } // IFsm
} // Zenlelio.Micro.Acquisition
