using System;

namespace Zenlelio.Micro.TaskManagement;

/// <remarks>
/// Data should only be retrieved if it is needed, e.g. if an exception needs to be carried through.
/// Therefore collecting the data should be implemented lazily.
/// </remarks>
public class PushNotificationTaskIdleEventArgs : EventArgs
{
    public PushNotificationTaskIdleEventArgs( Object data )
    {
        // From the base task, this is the data of the last pass that processed any, or null if
        // none did.
        LatestData = data;
    }

    public Object LatestData { get; private set; }
}
