// Stand-in for the native DirectShow graph builder of the movie writer, used by the C++/CLI runtime module of 029 (Zenlelio.Native64.cs).
internal struct CGraphBuilder
{
    /// <summary>
    /// The options of one graph build.
    /// </summary>
    internal struct BuildGraphOptions { }
}
