// Stand-in for WPF's System.Windows.Media.DrawingContext under Mono (runtime only): the type in the render methods' signatures of the graphic layers; nothing renders here.
namespace System.Windows.Media
{
    public abstract class DrawingContext
    {
    }
}
