using System;

namespace Zenlelio.Micro.Diagnostics
{
    /// <summary>
    /// The short forms of <see cref="ILocalEventLogService.Add(LocalEventType, string, object[], Exception, bool)"/>,
    /// the same as those of <see cref="LocalEventLog"/>: the entry is also written to the log file.
    /// </summary>
    public static class LocalEventLogServiceExtensions
    {
        public static void Add(this ILocalEventLogService service, LocalEventType eventType, string message)
        {
            service.Add(eventType, message, null, null, true);
        }

        public static void Add(this ILocalEventLogService service, LocalEventType eventType, Exception exception)
        {
            service.Add(eventType, exception.Message, null, exception, true);
        }
    }
}
