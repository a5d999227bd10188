// Stand-in for WPF's System.Windows.Interop.WindowInteropHelper under Mono (runtime only): the main window's handle that DocumentBase.ResolveLink resolves a shell link against, named on the way of every file that DocumentBase opens by its type; the stand-in windows have no native window, so their handle is zero.
namespace System.Windows.Interop
{
    public sealed class WindowInteropHelper
    {
        public WindowInteropHelper(Window window)
        {
            if (window == null)
                throw new ArgumentNullException(nameof(window));
        }

        public IntPtr Handle => IntPtr.Zero;
    }
}
