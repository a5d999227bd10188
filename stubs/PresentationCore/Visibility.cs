// Stand-in for WPF's System.Windows.Visibility under Mono (runtime only): how an element shows (the processing functions' property metadata holds one per property).
namespace System.Windows
{
    public enum Visibility : byte
    {
        Visible = 0,
        Hidden = 1,
        Collapsed = 2,
    }
}
