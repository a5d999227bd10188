// Stand-in for libjpeg's jpeg_compress_struct: an opaque native type that the C++/CLI runtime module of 029 (Zenlelio.Native64.cs) only handles by pointer.
internal struct jpeg_compress_struct { }
