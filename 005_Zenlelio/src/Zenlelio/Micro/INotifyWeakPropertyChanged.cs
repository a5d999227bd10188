using System.ComponentModel;

namespace Zenlelio.Micro;

/// <summary>
/// Represents a component that notifies listeners about property changes both by the usual
/// <see cref="INotifyPropertyChanged.PropertyChanged"/> event and by the weakly referencing
/// <see cref="INotifyOnlyWeakPropertyChanged.WeakPropertyChanged"/> event.
/// </summary>
public interface INotifyWeakPropertyChanged : INotifyPropertyChanged, INotifyOnlyWeakPropertyChanged
{
}
