// Stand-in for WPF's Microsoft.Win32.OpenFileDialog under Mono (runtime only): the file dialog the library's functions construct to ask for input files (AffineTransform without a transform collection).
namespace Microsoft.Win32
{
    public sealed class OpenFileDialog : FileDialog
    {
        public bool Multiselect { get; set; }
    }
}
