/*
 * Writes diagnostic text of the processing and analysis code (timings, matrix dumps, test output)
 * to the trace listeners, without a line break (Write) or with one (WriteLine).
 */
namespace Zenlelio.Micro.Diagnostics
{
    public static class DebugTracer
    {
        public static void Write(string message)
        {
            System.Diagnostics.Trace.Write(message);
        }

        public static void WriteLine(string message)
        {
            System.Diagnostics.Trace.WriteLine(message);
        }

        public static void WriteLine(string format, params object[] args)
        {
            System.Diagnostics.Trace.WriteLine(string.Format(format, args));
        }
    }
}
