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
        // Names that callers of another version use: they act as the default
        Confocal2,
        Fluorescence,
        NoForwardModel,
        _2PM,
        ApotomeMor,
        // The structured-illumination microscope the deconvolution screen offers (021 DeconvolutionViewModel)
        Sim,
    }
}
