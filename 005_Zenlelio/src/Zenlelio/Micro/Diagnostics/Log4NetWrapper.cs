/*
 * Extends the base log4net wrapper so that every error, and every debug message while
 * LocalEventLog.Instance.RedirectTracer is set, is also added to the local event log. Each
 * override calls the base method first.
 */
namespace Zenlelio.Micro.Diagnostics
{
    using System;
    public class Log4NetWrapper : Log4NetWrapperBase
    {
        /// <summary>
        /// The constructor is private, so instances come only from GetLogger.
        /// </summary>
        Log4NetWrapper(System.Type type)
            : base(type)
        {
        }
        
        /// <summary>
        /// Each call returns a new wrapper; nothing is cached per type.
        /// </summary>
        public static ILog2 GetLogger(Type type)
        {
            return new Log4NetWrapper(type);

        }

        protected override void OnLogDebug(object message)
        {
            base.OnLogDebug(message);
            if(LocalEventLog.Instance.RedirectTracer)
            {
                // The base logger has already run before this line, so the entry is written
                // there first.
                LocalEventLog.Instance.Add(LocalEventType.Trace, Convert.ToString(message), null, null, false);
            }
        }

        protected override void OnLogDebugFormat(string format, params object[] args)
        {
            base.OnLogDebugFormat(format, args);
            if(LocalEventLog.Instance.RedirectTracer)
            {
                // String.Format runs after the base call, so a malformed format throws
                // FormatException only after the base logger has handled the message.
                LocalEventLog.Instance.Add(LocalEventType.Trace, String.Format(format, args), null, null, false);
            }
        }

        protected override void OnLogError(object message)
        {
            base.OnLogError(message);
            // Errors are copied whatever the value of RedirectTracer.
            LocalEventLog.Instance.Add(LocalEventType.Error, Convert.ToString(message), null, null, false);
        }

        protected override void OnLogErrorFormat(string format, params object[] args)
        {
            base.OnLogErrorFormat(format, args);
            LocalEventLog.Instance.Add(LocalEventType.Error, String.Format(format, args), null, null, false);
        }
    }
}
