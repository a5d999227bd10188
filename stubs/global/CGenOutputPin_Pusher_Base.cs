// Stand-in for the native DirectShow pusher pin base of the movie writer, used by the C++/CLI runtime module of 029 (Zenlelio.Native64.cs).
internal struct CGenOutputPin_Pusher_Base
{
    /// <summary>
    /// The commands that the pusher thread takes.
    /// </summary>
    internal enum enThreadCmds
    {
        CMD_NONE,
        CMD_RUN,
        CMD_STOP,
    }
}
