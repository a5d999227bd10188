// Stand-in for libjpeg's jpeg_component_info: an opaque native type that the C++/CLI runtime module of 029 (Zenlelio.Native64.cs) only handles by pointer.
internal struct jpeg_component_info { }
