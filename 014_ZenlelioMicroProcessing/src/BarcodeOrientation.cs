/*
 * The orientations in which barcodes are searched.
 */
using System;

namespace Zenlelio.Micro.Processing
{
    [Flags]
    public enum BarcodeOrientation
    {
        None = 0,
        Horizontal = 0x1,
        Vertical = 0x2,
        All = Horizontal | Vertical,
    }
}
