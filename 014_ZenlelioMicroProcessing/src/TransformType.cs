/*
 * The domain change of a PSF conversion.
 */
namespace Zenlelio.Micro.Processing
{
    public enum TransformType
    {
        Other,
        PsfToPsf,
        PsfToOtf,
        PsfToSliceOtf,
        OtfToPsf,
        OtfToOtf,
        OtfToSliceOtf,
        SliceOtfToPsf,
        SliceOtfToOtf,
        SliceOtfToSliceOtf,
    }
}
