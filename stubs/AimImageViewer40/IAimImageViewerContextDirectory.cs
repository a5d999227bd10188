// Stand-in for the interface IAimImageViewerContextDirectory of the AIM image viewer COM type library (AimImageViewer40, not here): the members that AimImageViewerContextDirectoryClass declares.
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace AimImageViewer40
{
    public interface IAimImageViewerContextDirectory
    {
        [DispId(2)]
        int Entries();

        [SpecialName]
        [DispId(6)]
        AimImageViewer40.enumAimImageInformationText get_GalleryTextEntry([In()] int lIndex);

        [SpecialName]
        [DispId(6)]
        void set_GalleryTextEntry([In()] int lIndex, [In()] AimImageViewer40.enumAimImageInformationText Identifier);

        [SpecialName]
        [DispId(7)]
        bool get_TableColumnUsed([In()] AimImageViewer40.enumAimImageInformationText Column);

        [SpecialName]
        [DispId(7)]
        void set_TableColumnUsed([In()] AimImageViewer40.enumAimImageInformationText Column, [In()] bool Used);

        [DispId(10)]
        [return: MarshalAs(UnmanagedType.IUnknown)]
        object GetImageInformation();

        [DispId(11)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetText([In()] [MarshalAs(UnmanagedType.IUnknown)] object Image, [In()] AimImageViewer40.enumAimImageInformationText ID);

        [DispId(12)]
        [return: MarshalAs(UnmanagedType.IUnknown)]
        object Thumbnail([In()] int Entry);

        [DispId(13)]
        [return: MarshalAs(UnmanagedType.IUnknown)]
        object ClipboardContent();

        [DispId(14)]
        void Delete();

        [DispId(15)]
        void Cut();

        [DispId(16)]
        void Copy();

        [DispId(17)]
        void Paste();

        [DispId(18)]
        void Load();
    }
}
