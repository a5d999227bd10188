/*
 * A view model that runs the immediate acquisition actions (autofocus, auto exposure, live,
 * continuous, snap) and tells, with change notification, which of them is running; the action
 * buttons show each state.
 */
using System.ComponentModel;

namespace Zenlelio.Micro.Devices.ViewModels
{
    public interface IExperimentActionsViewModel : INotifyPropertyChanged
    {
        bool IsAutofocusRunning { get; }

        bool IsAutoExposureRunning { get; }

        bool IsLiveRunning { get; }

        bool IsContinuousRunning { get; }

        bool IsSnapRunning { get; }
    }
}
