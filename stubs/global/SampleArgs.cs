// Stand-in for the native block whose first slot holds the module's state handle: an opaque native type that the C++/CLI runtime module of 029 (Zenlelio.Native64.cs) only handles by pointer.
internal struct SampleArgs { }
