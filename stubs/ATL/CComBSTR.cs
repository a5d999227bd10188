// Stand-in for ATL's BSTR holder ATL::CComBSTR: an opaque native type that the C++/CLI runtime module of 029 (Zenlelio.Native64.cs) only handles by pointer.
namespace ATL
{
    internal struct CComBSTR { }
}
