// Stand-in for WPF's System.Windows.Controls.Dock under Mono (runtime only): the side an element docks to (the UI configuration's tool bars hold one).
namespace System.Windows.Controls
{
    public enum Dock
    {
        Left = 0,
        Top = 1,
        Right = 2,
        Bottom = 3,
    }
}
