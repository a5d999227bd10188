// Stand-in for a native DirectShow output pin of the movie writer: an opaque native type that the C++/CLI runtime module of 029 (Zenlelio.Native64.cs) only handles by pointer.
internal struct CGenOutputPin2_Pusher { }
