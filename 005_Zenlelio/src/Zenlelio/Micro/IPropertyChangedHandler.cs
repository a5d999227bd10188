using System.ComponentModel;

namespace Zenlelio.Micro;

/// <summary>
/// Defines the behavior to invoke when a weak event handler is handling the PropertyChanged event.
/// </summary>
public interface IPropertyChangedHandler
{
    /// <summary>
    /// Invokes the appropriate actions in response to a PropertyChanged event raised by a watched object.
    /// </summary>
    /// <param name="sender">The listening object.</param>
    /// <param name="e">The event data.</param>
    void OnObservedObjectPropertyChanged(object? sender, PropertyChangedEventArgs e);
}
