// Stand-in for the C++/CLI start-up code's marker class of the module, used by the C++/CLI runtime module of 029 (Zenlelio.Native64.cs).
namespace f
{
    internal sealed class ThisModule
    {
    }
}
