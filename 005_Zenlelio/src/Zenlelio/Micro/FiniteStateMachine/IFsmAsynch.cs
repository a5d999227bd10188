/*
 * Disposable state machine that adds Shutdown, also with a timeout.
 */
using System;

namespace Zenlelio.Micro.FiniteStateMachine
{
    public interface IFsmAsynch<T> : IFsm<T>, IDisposable where T : class
    {
        void Shutdown();

        void Shutdown(int timeout);
    }
}
