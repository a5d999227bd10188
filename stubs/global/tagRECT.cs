// Stand-in for Win32 RECT: an opaque native type that the C++/CLI runtime module of 029 (Zenlelio.Native64.cs) only handles by pointer.
internal struct tagRECT { }
