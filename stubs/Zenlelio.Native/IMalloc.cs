// Stand-in for the COM interface IMalloc: an opaque native type that the C++/CLI runtime module of 029 (Zenlelio.Native64.cs) only handles by pointer.
namespace Zenlelio.Native
{
    internal struct IMalloc { }
}
