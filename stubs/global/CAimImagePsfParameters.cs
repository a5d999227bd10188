// Stand-in for the native AIM point-spread-function parameters: an opaque native type that the C++/CLI runtime module of 029 (Zenlelio.Native64.cs) only handles by pointer.
internal struct CAimImagePsfParameters { }
