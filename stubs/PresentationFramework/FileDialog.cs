// Stand-in for WPF's Microsoft.Win32.FileDialog under Mono (runtime only): keeps the settings a caller gives it (AffineTransform's file choice); FileName stays as set, since no one can pick a file.
namespace Microsoft.Win32
{
    public abstract class FileDialog : CommonDialog
    {
        public string FileName { get; set; } = string.Empty;

        public string Filter { get; set; }

        public string InitialDirectory { get; set; }

        public string Title { get; set; }
    }
}
