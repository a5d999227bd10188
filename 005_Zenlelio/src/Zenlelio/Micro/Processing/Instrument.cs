namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// The kind of microscope that a point spread function is computed for (PSF metadata, "Instrument").
    /// </summary>
    public enum Instrument
    {
        NotSet,
        Other,
        WideField,
        Confocal,
        SpotScanning,
        ConfocalLineScanning,
        LightSheet,
        SPIMMicroscope,
    }
}
