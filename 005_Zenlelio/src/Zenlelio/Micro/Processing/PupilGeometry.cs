namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// The geometry of the objective pupil (PSF metadata, "PupilGeometry").
    /// </summary>
    public enum PupilGeometry
    {
        Other,
        Circular,
        Annular,
        PhaseRing0,
        PhaseRing1,
        PhaseRing2,
        PhaseRing3,
        // Names that callers of another version use: they act as the default
        BackFocalPlane,
        LinearXY,
        RingPhase9,
        Conventional,
    }
}
