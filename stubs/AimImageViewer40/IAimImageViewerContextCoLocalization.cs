// Stand-in for the interface IAimImageViewerContextCoLocalization of the AIM image viewer COM type library (AimImageViewer40, not here): the members that AimImageViewerContextCoLocalizationClass declares.
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace AimImageViewer40
{
    public interface IAimImageViewerContextCoLocalization
    {
        [SpecialName]
        [DispId(9)]
        [return: ComAliasName("stdole.OLE_COLOR")]
        uint get_ImageRegionColor([In()] int lRegion);

        [SpecialName]
        [DispId(9)]
        void set_ImageRegionColor([In()] int lRegion, [In()] [ComAliasName("stdole.OLE_COLOR")] uint Color);

        [DispId(11)]
        void ThresholdsFromImageOverlay([In()] double SigmaFactor);

        [DispId(12)]
        [return: MarshalAs(UnmanagedType.IUnknown)]
        object CutMask([In()] [MarshalAs(UnmanagedType.IUnknown)] object DestinationImage);

        [DispId(13)]
        void ReadFile([In()] [MarshalAs(UnmanagedType.BStr)] string FileName);

        [DispId(14)]
        void WriteFile([In()] [MarshalAs(UnmanagedType.BStr)] string FileName);
    }
}
