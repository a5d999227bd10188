// Stand-in for WPF's System.Windows.UIElement under Mono (runtime only): the base of the elements (menu items of the UI configuration hold one as their icon).
namespace System.Windows
{
    public class UIElement : DependencyObject
    {
    }
}
