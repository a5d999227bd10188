// Stand-in for the native DirectShow injector output pin of the movie writer, used by the C++/CLI runtime module of 029 (Zenlelio.Native64.cs).
internal struct CGenInjector2OutputPin
{
    /// <summary>
    /// The media type that the pin offers.
    /// </summary>
    internal struct MediaType { }
}
