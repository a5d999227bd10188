// Stand-in for Win32 EXCEPTION_POINTERS: an opaque native type that the C++/CLI runtime module of 029 (Zenlelio.Native64.cs) only handles by pointer.
internal struct _EXCEPTION_POINTERS { }
