// Stand-in for WPF's System.Windows.Controls.TabItem under Mono (runtime only): the tab that a document container's content can be, which the document area's current-container hook asks for.
namespace System.Windows.Controls
{
    public class TabItem : ContentControl
    {
    }
}
