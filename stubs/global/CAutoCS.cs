// Stand-in for a native scoped critical-section lock: an opaque native type that the C++/CLI runtime module of 029 (Zenlelio.Native64.cs) only handles by pointer.
internal struct CAutoCS { }
