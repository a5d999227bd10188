/*
 * Logging contract with six severity levels, Trace through Fatal, each with a method taking a
 * message object and one taking a format string with arguments. Only Trace and Debug expose
 * enabled checks, which let callers skip building costly messages at those levels.
 */
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Diagnostics
{
    public interface ILog2
    {
        bool IsTraceEnabled { get; }

        bool IsDebugEnabled { get; }

        void Trace(object message);

        [StringFormatMethod("format")]
        void TraceFormat(string format, params object[] args);

        void Debug(object message);

        [StringFormatMethod("format")]
        void DebugFormat(string format, params object[] args);

        void Info(object message);

        [StringFormatMethod("format")]
        void InfoFormat(string format, params object[] args);

        void Warn(object message);

        [StringFormatMethod("format")]
        void WarnFormat(string format, params object[] args);

        void Error(object message);

        [StringFormatMethod("format")]
        void ErrorFormat(string format, params object[] args);

        void Fatal(object message);

        [StringFormatMethod("format")]
        void FatalFormat(string format, params object[] args);
    }
}
