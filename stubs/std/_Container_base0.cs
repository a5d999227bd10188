// Stand-in for the C++ standard library's container base (std::_Container_base0): an opaque native type that the C++/CLI runtime module of 029 (Zenlelio.Native64.cs) only handles by pointer.
namespace std
{
    internal struct _Container_base0 { }
}
