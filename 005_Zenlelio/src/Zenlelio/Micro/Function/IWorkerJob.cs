/*
 * Read-only job view: name, status, whether it can cancel or pause, its active child and its
 * progress.
 */
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.FiniteStateMachine;

namespace Zenlelio.Micro.Jobs
{
    public interface IWorkerJob 
    {
        string Name { get; }

        JobStatus Status { get; }

        bool CanCancel { get; }

        bool CanPause { get; }

        IWorkerJob GetActiveChild();

        ProgressInfo GetProgressInfo();
    }
}
