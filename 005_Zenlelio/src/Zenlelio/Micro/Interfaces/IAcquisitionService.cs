/*
 * Contract for an acquisition service that reuses a stored experiment and reports running,
 * liveness and remaining time, with property-change notification.
 */
using System.ComponentModel;

namespace Zenlelio.Micro.Interfaces
{
    public interface IAcquisitionService: IService, INotifyPropertyChanged
	{
        void ReuseExperiment (IXStorage reusedExperimentStorage);
        bool IsExperimentRunning { get; }
        bool IsServiceAlive { get; }
        long RemainingTime { get; }
	}
}
