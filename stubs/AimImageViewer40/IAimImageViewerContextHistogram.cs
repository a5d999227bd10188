// Stand-in for the interface IAimImageViewerContextHistogram of the AIM image viewer COM type library (AimImageViewer40, not here): the members that AimImageViewerContextHistogramClass declares.
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace AimImageViewer40
{
    public interface IAimImageViewerContextHistogram
    {
        [DispId(13)]
        [return: MarshalAs(UnmanagedType.IUnknown)]
        object CutMask([In()] [MarshalAs(UnmanagedType.IUnknown)] object DestinationImage);
    }
}
