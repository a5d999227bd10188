/*
 * What the PSF viewer shows; Axial adds the axial view. Values combine as flags. They are the
 * PsfTypes bits of the same names (PSFViewerPlugin casts a mode to PsfTypes), Axial included.
 */
using System;

namespace CyriTix.View
{
    [Flags]
    public enum PSFViewModes
    {
        None = 0,
        PSF = 0x1,
        OTF = 0x2,
        SliceOTF = 0x4,
        Axial = 0x40000,
    }
}
