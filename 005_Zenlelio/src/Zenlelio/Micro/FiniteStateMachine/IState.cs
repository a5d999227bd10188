/*
 * Named state with settable entry, exit and do actions; AddChild nests another state machine in
 * it.
 */
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.FiniteStateMachine
{
    public interface IState<T> where T : class
    {
        ActionHandler<T> OnEntry { get; set; }

        ActionHandler<T> OnExit { get; set; }

        ActionHandler<T> DoAction { get; set; }

        string Name { get; }

        void AddChild(IFsm<T> fsm);
    }
}
