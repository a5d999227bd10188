/*
 * Adds methods that run a job in pre, main and post steps, plus raising progress changes.
 */
using System.Threading;
using System.Windows;

namespace Zenlelio.Micro.Jobs
{
    public interface IWorkerJobExecutive : IWorkerJob
    {
        void PreExecute();

        void Execute();

        void RaiseProgressChangedEvent(int percentage, int oldPercentage);

        void PostExecute(SynchronizationContext ctx);
    }
}
