// Stand-in for WPF's System.Windows.ResizeMode under Mono (runtime only): how a window may be resized (the UI configuration's windows hold one).
namespace System.Windows
{
    public enum ResizeMode
    {
        NoResize = 0,
        CanMinimize = 1,
        CanResize = 2,
        CanResizeWithGrip = 3,
    }
}
