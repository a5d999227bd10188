namespace Zenlelio.Micro.TaskManagement;

/// <summary>
///     Meant for objects that can return an ITaskControl instance,
///     (for example allowing the creation of a status bar progress indicator
///     based on the ITaskControl type.
/// </summary>
public interface IHasTaskControl
{
    /// <summary>
    ///     Gets the task control.
    /// </summary>
    ITaskControl GetTaskControl();
}
