/*
 * The kinds of point spread function data: domain (spatial PSF, OTF, confocal slice OTF; the
 * PSF_TYPE_* and DomainMask names are the same bits), orientation (polar) and the generation and
 * layout variants. Values combine as flags.
 */
using System;

namespace Zenlelio.Micro.Processing
{
    [Flags]
    public enum PsfTypes
    {
        None = 0,
        Psf = 0x1,
        Otf = 0x2,
        SliceOtf = 0x4,
        DomainMask = 0x7,
        PSF_TYPE_TIRFM = 0x8,
        Intensity = 0x10,
        IntensityCut = 0x20,
        Transfer = 0x40,
        Polar = 0x100,
        PolarPsf = Psf | Polar,
        PolarOtf = Otf | Polar,
        PolarSliceOtf = SliceOtf | Polar,
        SingleSpatial = 0x200 | Psf,
        SingleSpatialFull = 0x400 | SingleSpatial,
        ParaPoints = 0x800,
        Convolved = 0x1000,
        Detection = 0x2000,
        Illumination = 0x4000,
        WideField = 0x8000,
        WideFieldGreen = 0x10000 | WideField,
        ApoTome = 0x20000,
        Axial = 0x40000,
        ComplexFourier = 0x80000,
        Float = 0x100000,
        BoundaryConditionsSet = 0x200000,
        Other = 0x400000,
        // Names that callers of another version use: PSFProvider's marks for the orientation it
        // converts the PSFs to (polar unless _2DCartesian)
        _2DCartesian = 1 << 23,
        _3DPolar = 1 << 24,
    }
}
