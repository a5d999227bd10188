// Stand-in for an internal C++ standard library type (std::oj as the decompiler named it: string, vector and list helpers): an opaque native type that the C++/CLI runtime module of 029 (Zenlelio.Native64.cs) only handles by pointer.
namespace std
{
    internal struct oj { }
}
