// Stand-in for the interface IAimImageViewer of the AIM image viewer COM type library (AimImageViewer40, not here): the members that AimImageViewerClass declares.
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace AimImageViewer40
{
    public interface IAimImageViewer
    {
        [DispId(0)]
        [return: MarshalAs(UnmanagedType.Interface)]
        AimImageViewer40.AimImageViewerContext GetContext();

        [DispId(1)]
        void Create([In()] int ParentWindow);

        [DispId(2)]
        int GetWindowHandle();

        [DispId(3)]
        void Move([In()] int Left, [In()] int lTop, [In()] int lWidth, [In()] int lHeight);

        [DispId(4)]
        void Show([In()] bool Show);

        [DispId(5)]
        [return: MarshalAs(UnmanagedType.IUnknown)]
        object PrimaryImage();

        [DispId(13)]
        void GetScrollbarProperties([In()] AimImageViewer40.enumAimImageViewerScrollBar ScrollBar, out int Minimum, out int lMaximum, out int PageSize, out int Position);

        [DispId(14)]
        void SetScrollbarPosition([In()] AimImageViewer40.enumAimImageViewerScrollBar ScrollBar, [In()] int Position);
    }
}
