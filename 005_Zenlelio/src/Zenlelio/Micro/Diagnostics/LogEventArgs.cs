using System;

namespace Zenlelio.Micro.Diagnostics
{
    /// <summary>
    /// Tells the listeners of <see cref="ILocalEventLogService.WeakLogEvent"/> that an entry has been added to the log.
    /// </summary>
    public class LogEventArgs : EventArgs
    {
    }
}
