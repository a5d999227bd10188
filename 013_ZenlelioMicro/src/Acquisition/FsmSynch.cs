/*
 * Event-driven finite state machine that runs on the caller's thread. States are created the first
 * time their name is used and are kept in a dictionary. AddTransition wires them together, and
 * Trigger asks the current state for a successor, switches to it, raises StateChanged and then
 * starts the new state with the same data. Start resets the machine to StartState and fires
 * StartEvent, so transitions should be registered before Start is called. Fsm<T> holds only the
 * name and the StartState and FinalState names shared by all machines.
 */
using System;
using System.Collections.Generic;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Acquisition
{
    /// <summary>
    /// The base class of all state machimes
    /// </summary>
    /// <typeparam name="T">This must be the ancestors class of the FsmData class.</typeparam>
    public abstract class Fsm<T> where T : class
    {

        #region CONSTRUCTION

        /// <summary>
        /// A fsm should never be created without a name.
        /// </summary>
        /// <param name="name">the name of the fms, must be unique within the application</param>
        protected Fsm(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Copies a name only when the data is an FsmData; for any other T the name stays null.
        /// </summary>
        protected Fsm(T data)
        {
            FsmData fsmData = data as FsmData;
            if (fsmData != null)
            {
                Name = fsmData.Name;
            }
        }

        #endregion

        #region FIELDS

        /// <summary>
        /// The start state of each State machine.
        /// </summary>
        public const string StartState = "StartState";
        /// <summary>
        /// FsmAsynch stops its worker thread once the current state name equals this value.
        /// </summary>
        public const string FinalState = "FinalState";

        /// <summary>
        /// Name of the fsm in this state machine
        /// </summary>
        public string Name { get; set; }
    }
    #endregion

    /// <summary>
    /// syncronous status machine
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class FsmSynch<T> : Fsm<T>, IFsm<T> where T : class
    {
        #region Log

        private static readonly ILog2 log = 
            Log4NetWrapper.GetLogger(typeof(FsmSynch<T>));

        #endregion

        #region Constructor

        /// <summary>
        /// constructor of the FSM
        /// </summary>
        public FsmSynch(T data)
            :base(data)
        {
            // sets the statemachine in the StartState
            currentState = GetState(StartState);
        }

        #endregion

        #region EventHandler

        /// <summary>
        /// This event is thrown when the state is changed, mainly for logging.
        /// </summary>
        public event EventHandler<StateChangedEventArgs> StateChanged;

        #endregion

        #region FIELDS

        /// <summary>
        /// contains all states of the Fsm
        /// </summary>
        private readonly Dictionary<string,State<T>> states =
            new Dictionary<string, State<T>>();

        /// <summary>
        /// current state, Fsm must be intitialize in the StartState in the constructor.
        /// </summary>
        private State<T> currentState;

        #endregion

        #region Properties

        /// <summary>
        /// Current state of the fsm
        /// </summary>
        public string CurrentState
        {
            get
            {
                // ControlFsm and FsmAsynch compare this string with plain state names such as
                // "Idle" and FinalState.
                return currentState.ToString();
            }
        }

        /// <summary>
        /// indexer to get states by name
        /// </summary>
        /// <param name="stateName">Name of the state what will be returned.</param>
        /// <returns>never null, if &lt;stateName is not found&gt; a new state will be created</returns>
        public IState<T> this[string stateName]
        {
            get
            {
                return GetState(stateName);
            }
        }
        #endregion

        #region METHODS

        /// <summary>
        /// starts this Fsm, and with it all child Fsm too.
        /// </summary>
        /// <param name="data">it is needed, if the parent Fsm has to expect for starting the child Fsm</param>
        public virtual void Start(T data)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("FsmSynch: {0} started", Name);
            }
            // Resetting first means a restarted machine begins again from StartState, whatever
            // state it was left in.
            currentState = GetState(StartState);              
            // Trigger is virtual, so in FsmAsynch this call only queues the start event for the
            // worker thread.
            Trigger(FsmEvent.StartEvent, data);
        }

        public void AddTransition(string currentState, FsmEvent evnt, ConditionHandler<T> condition, string nextState)
        {
            // Shorthand that expects the condition to return true.
            AddTransition(currentState, evnt, condition, true, nextState);
        }

        public void AddTransition(string currentState, FsmEvent evnt,ConditionHandler<T> condition,bool expectedResult, string nextState)
        {
            // Both names go through GetState, so a state named here for the first time is created
            // on the spot, and a misspelled name yields a new state with no transitions rather
            // than an error.
            GetState(currentState).AddTransition(evnt, condition, expectedResult, GetState(nextState));
        }

        public void DoAction(T data)
        {
            // Runs the current state's do action without changing state.
            currentState.FireDo(data);
        }

        public virtual bool? Trigger(FsmEvent evnt, T data)
        {
            if (log.IsDebugEnabled && evnt != null)
            {
                log.DebugFormat("FsmSynch: {0} get trigger: {1} : {2}", Name, evnt.GetHashCode(), evnt.Name);
            }
            // Throws FsmException for null or NoEvent before any state is touched.
            CheckParameter(evnt);

            // Stays false when there is no current state; unlike FsmAsynch, the synchronous
            // machine never returns null.
            bool success=false;
            if (currentState != null)
            {
                State<T> nextState;
                success = currentState.Trigger(evnt, data, out nextState);
                // A null successor means no transition was taken and the machine stays where it
                // is.
                if (nextState != null)
                {
                    State<T> oldState = currentState;
                    // The field is updated before StateChanged is raised and before the new state
                    // starts, so handlers and the new state's start code already see the new
                    // CurrentState.
                    currentState = nextState;

                    if (StateChanged != null)
                    {
                        StateChanged(this, new StateChangedEventArgs(oldState.Name, currentState.Name));
                    }
                    currentState.Start(data);
                }
            }
            return success;
        }

        #endregion

        #region INTERN

        internal State<T> GetState(string stateName)
        {
            State<T> s;
            // An unknown name creates a State that carries the machine's current Name and
            // registers it, so from then on every name maps to one State instance.
            if (states.ContainsKey(stateName))
            {
                s = states[stateName];
            }
            else
            {
                s = new State<T>(stateName, Name);
                states.Add(stateName, s);
            }
            return s;
        }

        protected static void CheckParameter(FsmEvent evnt)
        {
            // The cast to object forces a reference comparison, so only the shared NoEvent
            // instance is rejected, whatever equality FsmEvent defines.
            if (evnt == null || (object)evnt == (object)FsmEvent.NoEvent)
            {
                throw new FsmException("Fsm.Trigger: A trigger event cannot be null or NoEvent!");
            }
        }
        #endregion
    }
}
