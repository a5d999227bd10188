// Stand-in for the C++/CLI start-up code's progress states, used by the C++/CLI runtime module of 029 (Zenlelio.Native64.cs).
namespace f
{
    internal static class Progress
    {
        /// <summary>
        /// How far a start-up or shut-down step has come.
        /// </summary>
        internal enum State
        {
            Uninitialized,
            Started,
            Completed,
        }
    }
}
