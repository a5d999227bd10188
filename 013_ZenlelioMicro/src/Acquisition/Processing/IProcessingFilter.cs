/*
 * A filter of a processing graph: it has a name, can be switched active, goes through the
 * PrepareStart/Start/PrepareStop/Stop cycle, takes new settings with RequestUpdate and tells its
 * graph about actions (service requests or responses) through ActionTriggered.
 */
using System;

namespace Zenlelio.Micro.Acquisition.Processing
{
    public interface IProcessingFilter : IXPersistable
    {
        event EventHandler<EventArgs> ActionTriggered;

        string Name { get; }

        ProcessingFilterState State { get; }

        bool IsActive { get; set; }

        void PrepareStart();

        void Start();

        void PrepareStop();

        void Stop(bool cancelPending);

        void RequestUpdate(IXStorage storage);
    }
}
