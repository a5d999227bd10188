// Stand-in for a native one-byte availability flag (255 unknown, 1 yes, 0 no): an opaque native type that the C++/CLI runtime module of 029 (Zenlelio.Native64.cs) only handles by pointer.
internal struct CAvailableHelper { }
