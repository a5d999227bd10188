// Stand-in for a Win32 palette handle (HPALETTE): an opaque native type that the C++/CLI runtime module of 029 (Zenlelio.Native64.cs) only handles by pointer.
internal struct HPALETTE__ { }
