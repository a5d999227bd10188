// Stand-in for the C++/CLI start-up code's LanguageSupport block: an opaque native type that the C++/CLI runtime module of 029 (Zenlelio.Native64.cs) only handles by pointer.
namespace f
{
    internal struct LanguageSupport { }
}
