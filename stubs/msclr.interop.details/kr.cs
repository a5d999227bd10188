// Stand-in for an internal msclr marshalling buffer holder: an opaque native type that the C++/CLI runtime module of 029 (Zenlelio.Native64.cs) only handles by pointer.
namespace msclr.interop.details
{
    internal struct kr { }
}
