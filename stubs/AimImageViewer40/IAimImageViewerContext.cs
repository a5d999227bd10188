// Stand-in for the interface IAimImageViewerContext of the AIM image viewer COM type library (AimImageViewer40, not here): the members that AimImageViewerContextClass declares.
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace AimImageViewer40
{
    public interface IAimImageViewerContext
    {
        [SpecialName]
        [DispId(14)]
        bool get_Animate([In()] AimImageViewer40.enumAimImageViewerCoordinate eCoordinate);

        [SpecialName]
        [DispId(14)]
        void set_Animate([In()] AimImageViewer40.enumAimImageViewerCoordinate eCoordinate, [In()] bool Animate);

        [SpecialName]
        [DispId(15)]
        int get_AnimateMinimum([In()] AimImageViewer40.enumAimImageViewerCoordinate eCoordinate);

        [SpecialName]
        [DispId(15)]
        void set_AnimateMinimum([In()] AimImageViewer40.enumAimImageViewerCoordinate eCoordinate, [In()] int Minimum);

        [SpecialName]
        [DispId(16)]
        int get_AnimateMaximum([In()] AimImageViewer40.enumAimImageViewerCoordinate eCoordinate);

        [SpecialName]
        [DispId(16)]
        void set_AnimateMaximum([In()] AimImageViewer40.enumAimImageViewerCoordinate eCoordinate, [In()] int Maximum);

        [DispId(20)]
        [return: MarshalAs(UnmanagedType.Interface)]
        AimImageViewer40.AimImageViewer Viewer([In()] AimImageViewer40.enumAimImageViewer ViewerType, [In()] int Index);

        [DispId(32)]
        void DrawToBitmap([In()] [MarshalAs(UnmanagedType.IUnknown)] object Bitmap);

        [DispId(33)]
        void GetMousePosition(out int plImageX, out int plImageY, out int plImageZ, out int plImageT, out int plImageC);

        [DispId(34)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetMousePositionText();

        [DispId(35)]
        [return: MarshalAs(UnmanagedType.IUnknown)]
        object GetVectorOverlay([In()] int Index);
    }
}
