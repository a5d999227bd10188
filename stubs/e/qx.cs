// Stand-in for a native fixed buffer of 260 wide characters (a MAX_PATH path): an opaque native type that the C++/CLI runtime module of 029 (Zenlelio.Native64.cs) only handles by pointer.
namespace e
{
    internal struct qx { }
}
