using System.Diagnostics;

namespace Zenlelio.Micro.Diagnostics
{
    /// <summary>
    /// Reports states that the code does not expect but can go on from (an unbalanced
    /// acquire/release count of the memory accessors): written to the trace as a warning.
    /// </summary>
    public static class IssueTracker
    {
        public static void UnexpectedValue(string message)
        {
            Trace.TraceWarning("Unexpected value: " + message);
        }
    }
}
