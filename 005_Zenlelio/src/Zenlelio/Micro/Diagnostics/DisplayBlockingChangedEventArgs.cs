using System;

namespace Zenlelio.Micro.Diagnostics
{
    /// <summary>
    /// Tells whether a blocking user information is shown now (<see cref="ILocalEventLogService.BlockingMessageEvent"/>).
    /// </summary>
    public class DisplayBlockingChangedEventArgs : EventArgs
    {
        public DisplayBlockingChangedEventArgs(bool isBlocking)
        {
            IsBlocking = isBlocking;
        }

        public bool IsBlocking { get; }
    }
}
