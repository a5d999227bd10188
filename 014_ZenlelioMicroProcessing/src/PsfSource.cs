/*
 * Where a PSF comes from: a theoretical model (with its diffraction theory), a measured bead or an
 * external PSF document.
 */
namespace Zenlelio.Micro.Processing
{
    public enum PsfSource
    {
        None,
        Undefined,
        NotSet,
        Unknown,
        Theoretical,
        Calculated,
        Model,
        Scalar,
        Debye,
        Richards,
        Vectorial,
        SigmaTh,
        Sectioning,
        Sted,
        Sted4pi,
        StedParabolic,
        Bead,
        External,
        ExternalSinglePsf,
        ExternalMultiPsf,
        Other,
    }
}
