// Stand-in for a Win32 critical section (CRITICAL_SECTION): an opaque native type that the C++/CLI runtime module of 029 (Zenlelio.Native64.cs) only handles by pointer.
internal struct _RTL_CRITICAL_SECTION { }
