// Stand-in for the C++ standard library's iterator tag std::_Nonscalar_ptr_iterator_tag: an opaque native type that the C++/CLI runtime module of 029 (Zenlelio.Native64.cs) only handles by pointer.
namespace std
{
    internal struct _Nonscalar_ptr_iterator_tag { }
}
