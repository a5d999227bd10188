// Stand-in for the native class factory of the module: an opaque native type that the C++/CLI runtime module of 029 (Zenlelio.Native64.cs) only handles by pointer.
internal struct CZENFactory { }
