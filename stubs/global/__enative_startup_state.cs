// Stand-in for the C runtime's native start-up states, used by the C++/CLI runtime module of 029 (Zenlelio.Native64.cs).
internal enum __enative_startup_state
{
    __uninitialized,
    __initializing,
    __initialized,
}
