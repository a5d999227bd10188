/*
 * Implements one state of a nested state machine: it keeps the outgoing transitions per event,
 * optional entry, exit and do actions, and child machines that run while the state is active.
 * Start runs the entry action, then starts and triggers every child. Trigger offers an event to
 * the active children first and uses the state's own transitions only when no child consumed it;
 * once all children are finished the event becomes NoEvent. Action exceptions are wrapped into
 * FsmException with the state name, and the names "StartState" and "FinalState" are treated
 * specially.
 */
using System;
using System.Collections.Generic;

namespace Zenlelio.Micro.Acquisition
{
  /// <summary>
  /// The delegate definition for actions of states.
  /// </summary>
  /// <typeparam name="T">The type of the data used by this state machine.</typeparam>
  /// <param name="data">The current data of the state machine from the previous state change.</param>
  public delegate void ActionHandler<T>(T data);

  /// <summary>
  /// The delegate definition for transition conditions.
  /// </summary>
  /// <typeparam name="T">The type of the data used by this state machine.</typeparam>
  /// <param name="data">The current data of the state machine from the previous state change.</param>
  /// <returns>True if the condition holds for the current data, otherwise false.</returns>
  public delegate bool ConditionHandler<T>(T data);

  /// <summary>
  /// A state of a state machine.
  /// </summary>
  /// <typeparam name="T">The type of the data used by this state machine.</typeparam>
  internal class State<T> : IState<T> where T : class
  {
    /// <summary>
    /// Returns a string representation of this object
    /// </summary>
    /// <returns>The name of the state</returns>
    public override string ToString()
    {
      // The name is also what FsmException reports as the state.
      return Name;
    }

    #region Data

    /// <summary>
    /// Mapping event -> transition.
    /// Used for the internal transitions of the state machine.
    /// </summary>
    private Dictionary<FsmEvent, List<Transition<T>>> eventMap = new Dictionary<FsmEvent, List<Transition<T>>>();
    /// <summary>
    /// The list of child state machines connected to this state.
    /// </summary>
    private List<IFsm<T>> childs = new List<IFsm<T>>();
    /// <summary>
    /// The list of active state machines connected to this state.
    /// </summary>
    private List<IFsm<T>> activeChilds = new List<IFsm<T>>();

    #endregion // Data

    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="State"/> class.
    /// </summary>
    /// <param name="name">The name of the state.</param>
    /// <param name="owner">The name of the owning state machine.</param>
    public State(string name, string owner)
    {
      Name = name;
      Owner = owner;
    }
    #endregion // Constructor

    #region Properties
    /// <summary>
    /// The name of the state.
    /// </summary>
    public string Name
    {
      get;
      private set;
    }

    /// <summary>
    /// The name of the owning state machine.
    /// </summary>
    public string Owner
    {
      get;
      private set;
    }

    /// <summary>
    /// The delegate of the state entry actions.
    /// </summary>
    public ActionHandler<T> OnEntry
    {
      get;
      set;
    }

    /// <summary>
    /// The delegate of the state exit actions.
    /// </summary>
    public ActionHandler<T> OnExit
    {
      get;
      set;
    }

    /// <summary>
    /// The delegate of the state do actions.
    /// </summary>
    public ActionHandler<T> DoAction
    {
      get;
      set;
    }
    #endregion // Properties

    #region "Methods"
    /// <summary>
    /// Starting this state.
    /// Called when the state is entered.
    /// </summary>
    /// <param name="data">The data to pass to this state.</param>
    public void Start(T data)
    {
      // The entry action runs before any child starts; the active list is rebuilt from all
      // children on each entry, so a re-entered state restarts them.
      FireOnEntry(data);
      activeChilds.Clear();
      foreach (IFsm<T> fsm in childs)
      {
        activeChilds.Add(fsm);
        fsm.Start(data);
        // The data must be an FsmData, since its CurrentEvent is used to trigger each child
        // directly after starting it.
        FsmData fsmData = (data as FsmData);
        fsm.Trigger(fsmData.CurrentEvent, data);
      }
    }

    /// <summary>
    /// Adds a child state machine to this state.
    /// </summary>
    /// <param name="fsm">The state machine to add.</param>
    public void AddChild(IFsm<T> fsm)
    {
      // Only synchronous machines can run inside a state; an asynchronous one is rejected with
      // this state's name.
      if (fsm is IFsmAsynch<T>)
      {
        throw new FsmException("A child state machine must be synchronous!", Name);
      }
      childs.Add(fsm);
    }

    /// <summary>
    /// Adds a transition to another state. If an event was already added it will be overwritten.
    /// </summary>
    /// <param name="evnt">The event that triggers the transition.</param>
    /// <param name="condition">The condition which needs to apply for the transition.</param>
    /// <param name="expectedResult">The result of the condition which should hold.</param>
    /// <param name="next">The next state.</param>
    public void AddTransition(FsmEvent evnt, ConditionHandler<T> condition, bool expectedResult, State<T> next)
    {
      // The special states are recognised by name only, so "StartState" and "FinalState" are
      // reserved.
      if (Name == "FinalState")
      {
        throw new FsmException("The final state cannot be the start point of a transition!", Name);
      }
      if (next.Name == "StartState")
      {
        throw new FsmException("The start state cannot be the end point of a transition!", Name);
      }
      // Every start-state transition is stored under StartEvent with no condition, whatever was
      // passed; a second one throws.
      if (Name == "StartState")
      {
        // force start transition to fire initiall
        evnt = FsmEvent.StartEvent;
        condition = null;
        if (eventMap.ContainsKey(evnt))
        {
          throw new FsmException("The start state must have only one transition without an event and without a condition!", Name);
        }
      }
      Transition<T> transition = new Transition<T>(condition, expectedResult, next);
      // A transition for an event already present is appended, not replaced; Trigger checks them
      // in insertion order and takes the first whose condition matches.
      if (eventMap.ContainsKey(evnt))
      {
        eventMap[evnt].Add(transition);
      }
      else
      {
        List<Transition<T>> listTransition = new List<Transition<T>>();
        listTransition.Add(transition);
        eventMap.Add(evnt, listTransition);
      }
    }

    /// <summary>
    /// Trigger an event to the specific state and its child state machines.
    /// </summary>
    /// <param name="evnt">The event to trigger.</param>
    /// <param name="data">The data to pass.</param>
    /// <param name="newState">On return if a new state is active this state is returned else null.</param>
    /// <returns>True if the transition was triggered or there is a child state machine waiting for events else false.</returns>
    internal bool Trigger(FsmEvent evnt, T data, out State<T> newState)
    {
      newState = null;

      // Children get the event first; a child that reaches FinalState is removed and i is stepped
      // back so the next child is not skipped.
      if (activeChilds.Count > 0)
      {
        bool reuseEvent = false;
        for (int i = 0; i < activeChilds.Count; i++)
        {
          // The results are ORed, so the event counts as consumed if any active child took it.
          reuseEvent |= activeChilds[i].Trigger(evnt, data).Value;

          if (activeChilds[i].CurrentState == "FinalState")
          { // remove it!!!
            activeChilds.RemoveAt(i);
            i--;
          }
        }
        // A consumed event never reaches this state's own transitions.
        if (reuseEvent)
        {
          return true;
        }
        
        // When the last child finished, the event is replaced by NoEvent so a transition
        // registered for NoEvent fires next; e.g. one child driven into FinalState by event E
        // without consuming it leaves this state to its NoEvent transition.
        if (activeChilds.Count == 0)
        {
          evnt = FsmEvent.NoEvent;
        }
      }
      if (eventMap.ContainsKey(evnt))
      {
        List<Transition<T>> listTransition = eventMap[evnt];
        foreach (Transition<T> transition in listTransition)
        {
          // A null condition always matches; otherwise the condition's result must equal
          // ExpectedResult, so a false-expected transition fires when the condition returns false.
          if (transition.Condition == null ||
          transition.Condition(data) == transition.ExpectedResult)
          {
            // The exit action runs before the next state is handed back.
            FireOnExit(data);
            newState = transition.NextState;

            // stop if a new state is reached.
            return newState.Name != "FinalState";
          }
        }
      }
      return false;
    }

    private void FireOnEntry(T data)
    {
      Fire(OnEntry, data, "OnEntry");
    }

    /// <summary>
    /// Do action of this state.
    /// </summary>
    /// <param name="data">The data to pass.</param>
    internal void FireDo(T data)
    {
      // Child machines run their do actions before this state's own.
      foreach (IFsm<T> fsm in activeChilds)
      {
        fsm.DoAction(data);
      }
      Fire(DoAction, data, "DoAction");
    }

    private void FireOnExit(T data)
    {
      Fire(OnExit, data, "OnExit");
    }

    /// <summary>
    /// Fires a specific action.
    /// </summary>
    /// <param name="handler">The delegate of the action to call.</param>
    /// <param name="data">The data to pass to the delegate.</param>
    /// <param name="action">The name of the action (for exception output purposes).</param>
    private void Fire(ActionHandler<T> handler, T data, string action)
    {
      // Any exception from the action becomes an FsmException with the action kind, the handler's
      // method name and this state's name, and the original as inner exception.
      try
      {
        if (handler != null)
        {
          handler(data);
        }
      }
      catch (Exception ex)
      {
        string methodInfo = string.Empty;
        if (handler != null)
        {
          methodInfo = " on method: " + handler.Method.Name;
        }
        string msg = "Error calling the " + action + " action" + methodInfo;
        throw new FsmException(msg, Name, ex);
      }
    }
    #endregion "Methods"
  } // State
} // Zenlelio.Micro.Acquisition
