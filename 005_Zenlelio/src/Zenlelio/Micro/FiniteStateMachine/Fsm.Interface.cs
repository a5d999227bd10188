/*
 * Defines the generic state machine contract: delegates for conditions and actions on data of type
 * T, and IFsm, whose states are found by name and which reports StateChanged, runs through Start,
 * Trigger and DoAction, and takes transitions from a state and event to a next state under a
 * condition.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.FiniteStateMachine
{
    public delegate bool ConditionHandler<T>(T data);
    public delegate void ActionHandler<T>(T data);

    public interface IFsm<T> where T : class
    {
        IState<T> this[string stateName]{get;}
        event EventHandler<StateChangedEventArgs> StateChanged;

        string CurrentState { get; }

        bool? Trigger(FsmEvent evnt, T data);

        void DoAction(T data);

        void Start(T data);

        void AddTransition(string currentState, FsmEvent evnt, ConditionHandler<T> condition, string nextState);

        void AddTransition(string currentState, FsmEvent evnt, ConditionHandler<T> condition,
            bool expectedResult, string nextState);
    }
}
