// Stand-in for an internal ATL type (ATL::rv as the decompiler named it: pointer and string holders): an opaque native type that the C++/CLI runtime module of 029 (Zenlelio.Native64.cs) only handles by pointer.
namespace ATL
{
    internal struct rv { }
}
