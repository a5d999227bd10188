// Stand-in for WPF's System.Windows.Controls.ContentControl under Mono (runtime only): an element with one content (a document container's control, a window).
namespace System.Windows.Controls
{
    public class ContentControl : FrameworkElement
    {
        public object Content { get; set; }
    }
}
