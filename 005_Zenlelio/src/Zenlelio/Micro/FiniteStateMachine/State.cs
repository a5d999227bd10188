/*
 * Implements one state of a hierarchical state machine: entry, exit and do actions, outgoing
 * transitions keyed by event, and synchronous child machines that run while the state is active.
 * Trigger first offers an event to the active children, and only uses the state's own transitions
 * when no child handled it. Once every child reaches FinalState, the event is replaced by NoEvent
 * so that a completion transition can fire. Start must run on entry so that the active child list
 * is rebuilt.
 */
using System;
using System.Collections.Generic;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.FiniteStateMachine
{
    internal class State<T> : IState<T> where T : class
    {
        public State(string name, string owner)
        {
            Name = name;
            Owner = owner;
        }

        public string Name { get; private set; }
        public string Owner { get; private set; }
      
        public ActionHandler<T> OnEntry { get; set; }
        public ActionHandler<T> OnExit { get; set; }
        public ActionHandler<T> DoAction { get; set; }

        /// <summary>
        /// Runs OnEntry before the children start, and clears the active list first so that
        /// re-entering the state restarts every child.
        /// </summary>
        public void Start(T data)
        {
            FireOnEntry(data);

            activeChilds.Clear();
            foreach (var child in childs)
            {
                activeChilds.Add(child);
                child.Start(data);
                var fsmData = data as FsmData;
                // Each child is immediately fed the event that caused entry into this state, when
                // the data is an FsmData that carries it.
                if (fsmData != null)
                    child.Trigger(fsmData.CurrentEvent, data);
            }
        }

        public void AddChild(IFsm<T> fsm)
        {
            if (fsm is IFsmAsynch<T>)
                throw new FsmException("A child state machine must be synchronous!", Name);
            childs.Add(fsm);
        }

        public void AddTransition(FsmEvent evnt, ConditionHandler<T> condition, bool expectedResult, State<T> next)
        {
            // The names StartState and FinalState mark the special states: a start state has its
            // event forced to StartEvent and its condition dropped, and may hold only one
            // transition.
            if (Name == "FinalState")
                throw new FsmException("The final state cannot be the start point of a transition!", Name);
            if (next.Name == "StartState")
                throw new FsmException("The start state cannot be the end point of a transition!", Name);

            if (Name == "StartState")
            {
                evnt = FsmEvent.StartEvent;
                condition = null;
                if (eventMap.ContainsKey(evnt))
                    throw new FsmException("The start state must have only one transition without an event and without a condition!", Name);
            }
            var transition = new Transition<T>(condition, expectedResult, next);
            // Several transitions on the same event are kept in order, and Trigger takes the first
            // one whose condition passes.
            if (eventMap.ContainsKey(evnt))
            {
                eventMap[evnt].Add(transition);
            }
            else
            {
                var list = new List<Transition<T>>();
                list.Add(transition);
                eventMap.Add(evnt, list);
            }
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Returns true when a child handled the event or a transition leads to a non-final state.
        /// A move to FinalState sets newState but returns false, and newState stays null when
        /// nothing matched.
        /// </summary>
        internal bool Trigger(FsmEvent evnt, T data, out State<T> newState)
        {
            newState = null;
            if (activeChilds.Count > 0)
            {
                bool childResult = false;
                for (int i = 0; i < activeChilds.Count; i++)
                {
                    childResult |= activeChilds[i].Trigger(evnt, data).Value;
                    if (activeChilds[i].CurrentState == "FinalState")
                    {
                        // remove active child from list
                        activeChilds.RemoveAt(i);
                        // Stepping the index back keeps the next child from being skipped after
                        // the removal.
                        i--;
                    }
                }
                if (childResult)
                    return true;
                if (activeChilds.Count == 0) // all childs finished => send NoEvent to self 
                    evnt = FsmEvent.NoEvent;
            }
            if (eventMap.ContainsKey(evnt))
            {
                var transitions = eventMap[evnt];
                foreach (var transition in transitions)
                {
                    // A transition matches when it has no condition or its condition returns the
                    // expected result, so one condition with opposite expected results can drive
                    // two branches.
                    if (transition.Condition == null || transition.Condition(data) == transition.ExpectedResult)
                    {
                        // OnExit runs only once a matching transition is found, before the new
                        // state is handed back.
                        FireOnExit(data);
                        newState = transition.NextState;
                        var isFinalState = newState.Name == "FinalState";
                        return !isFinalState;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Runs each active child's DoAction before this state's own.
        /// </summary>
        internal void FireDo(T data)
        {
            foreach (var child in activeChilds)
            {
                child.DoAction(data);
            }
            Fire(DoAction, data, "DoAction");
        }

        private void FireOnEntry(T data)
        {
            Fire(OnEntry, data, "OnEntry");
        }

        private void FireOnExit(T data)
        {
            Fire(OnExit, data, "OnExit");
        }

        /// <summary>
        /// A throwing handler is logged with the state name and method name, then wrapped in an
        /// FsmException that carries the original exception as its inner exception.
        /// </summary>
        private void Fire(ActionHandler<T> handler, T data, string action)
        {
            try
            {
                if (handler != null)
                    handler(data);
            }
            catch (Exception e)
            {
                string method = String.Empty;
                if (handler != null)
                    method = " on method: " + handler.Method.Name;
                var message = "Error calling the " + action + " action" + method;
                Log.ErrorFormat("Exception occoured in state: {0}; {1}\n{2}", Name, message, e.Message);
                throw new FsmException(message, Name, e);
            }
        }

        private readonly Dictionary<FsmEvent, List<Transition<T>>> eventMap = new Dictionary<FsmEvent, List<Transition<T>>>();
        private readonly List<IFsm<T>> childs = new List<IFsm<T>>();
        private readonly List<IFsm<T>> activeChilds = new List<IFsm<T>>();

        private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(State<T>));
    }
}
