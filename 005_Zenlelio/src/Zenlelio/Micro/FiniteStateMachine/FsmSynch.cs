using System;
using System.Collections.Generic;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.FiniteStateMachine
{
  /// <summary>Concrete implementation of a synchronous FSM.</summary>
  /// <typeparam name="T">FSM data type.
  /// This data type has to be provided by the using environment!</typeparam>
  public class FsmSynch<T> : Fsm<T>, IFsm<T> where T : class
  {
    private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(FsmSynch<T>));

    private State<T> currentState;

    /// <summary>
    /// Event which is throw when state changes.
    /// </summary>
    public event EventHandler<StateChangedEventArgs> StateChanged;

    /// <summary>Dictionary for all states of this FSM.</summary>
    private Dictionary<string, State<T>> states = new Dictionary<string, State<T>>();

    /// <summary>Constructor.</summary>
    /// <param name="data">FSM instance data
    /// (for FSMs of type<see cref="FsmData"/>)</param>
    public FsmSynch(T data)
      : base(data)
    {
      // Creates the StartState entry. Name is already set here, since the base constructor has
      // run.
      currentState = this.GetState(StartState);
    }

    #region IFsm Members

    /// <summary>Get the current state name of this FSM.</summary>
    /// <value>Current State Name</value>
    public string CurrentState
    {
      get { return currentState.ToString(); }
    }

    /// <summary>Indexer for accessing the states of an FSM by name.
    /// If no state could be found for the given name a new and empty state is created.</summary>
    /// <param name="stateName">Name of state.</param>
    /// <returns>Corresponding state instance.</returns>
    public IState<T> this[string stateName]
    {
      // A missing name creates a new empty state, so a misspelt name gives a state with no
      // transitions instead of an error.
      get { return GetState(stateName); }
    }

    /// <summary>Start of a state machine.</summary>
    /// <param name="data">FSM instance data.</param>
    public virtual void Start(T data)
    {
      if (Log.IsDebugEnabled)
      {
        Log.DebugFormat("FsmSynch: {0} started", Name);
      }

      // Every Start goes back to StartState, and StartEvent then takes the first transition out of
      // it.
      this.currentState = GetState(StartState);

      // Use the special start event to enter 
      // the very first state!
      this.Trigger(FsmEvent.StartEvent, data);
    }

    /// <summary>
    /// Adds a transition to the dispatcher graph.
    /// </summary>
    /// <param name="currentState">Current state</param>
    /// <param name="evnt">Event to trigger the transition</param>
    /// <param name="condition">Condition to be evaluated by the
    /// context</param>
    /// <param name="nextState">Next state</param>
    public void AddTransition(
      string currentState,
      FsmEvent evnt,
      ConditionHandler<T> condition,
      string nextState)
    {
      this.AddTransition(currentState, evnt, condition, true, nextState);
    }

    /// <summary>
    /// Adds a transition to the dispatcher graph.
    /// </summary>
    /// <param name="currentState">Current state</param>
    /// <param name="evnt">Event to trigger the transition</param>
    /// <param name="condition">Condition to be evaluated by the
    /// context</param>
    /// <param name="expectedResult">The expected result</param>
    /// <param name="nextState">Next state</param>
    public void AddTransition(
      string currentState,
      FsmEvent evnt,
      ConditionHandler<T> condition,
      bool expectedResult,
      string nextState)
    {
      // Both states are created on demand, so transitions can be added in any order.
      GetState(currentState).AddTransition(
        evnt, condition, expectedResult, GetState(nextState));
    }

    /// <summary>Perform the actual state response action.</summary>
    /// <param name="data">FSM instance data.</param>
    public void DoAction(T data)
    {
      currentState.FireDo(data);
    }

    /// <summary>Provide access to the trigger interface!
    /// <para>This is basically an synchronous FSM where the caller will be blocked
    /// until the transition back into the state FSM machine has finished.</para></summary>
    /// <param name="evnt">FSM event for state transition.</param>
    /// <param name="data">FSM instance data.</param>
    public virtual bool? Trigger(FsmEvent evnt, T data)
    {
      if (Log.IsDebugEnabled && evnt != null)
      {
        Log.DebugFormat("FsmSynch: {0} get trigger: {1} : {2}", Name, evnt.GetHashCode(), evnt.Name);
      }

      CheckParameter(evnt);

      bool isFound = false;
      if (currentState != null)
      {
        State<T> newState;
        // A consumed event that gives no new state leaves the state unchanged. The return value
        // tells only whether the event was found.
        isFound = currentState.Trigger(evnt, data, out newState);
        if (newState != null)
        {
          State<T> oldState = currentState;

          // Switched before notifying, so handlers already see the new CurrentState.
          currentState = newState;

          // Order: first the subclass hook, then the StateChanged event, and last the new state's
          // Start with the data.
          OnStateChanged(oldState.Name, currentState.Name);
          if (StateChanged != null)
          {
            StateChanged(this, new StateChangedEventArgs(oldState.Name, currentState.Name));
          }

          currentState.Start(data);
        }
      }

      // Never null here. Only FsmAsynch returns null.
      return isFound;
    }
    #endregion

    /// <summary>Helper function to find the state instance with the given name.
    /// Creates and adds a new and empty state object
    /// if no matching state has been found.</summary>
    /// <param name="stateName">State name to look for.</param>
    /// <returns>State with the given name.</returns>
    internal State<T> GetState(string stateName)
    {
      State<T> state;
      // Names are case-sensitive dictionary keys, and a null name throws ArgumentNullException.
      if (states.ContainsKey(stateName))
      {
        state = states[stateName];
      }
      else
      {
        state = new State<T>(stateName, Name);
        states.Add(stateName, state);
      }

      return state;
    }

    /// <summary>Check function for given event objects.</summary>
    /// <param name="evnt">FSM event instance.
    /// Raises an exceptions if this object is not good!</param>
    protected static void CheckParameter(FsmEvent evnt)
    {
      // A null or NoEvent parameter is not allowed !!!
      if (evnt == null || evnt == FsmEvent.NoEvent)
      {
        throw new FsmException("Fsm.Trigger: A trigger event cannot be null or NoEvent!");
      }
    }

    /// <summary>
    /// Called before StateChanged is raised, on the thread that runs the transition.
    /// </summary>
    protected virtual void OnStateChanged(string oldState, string newState)
    {
    }
  }
}
