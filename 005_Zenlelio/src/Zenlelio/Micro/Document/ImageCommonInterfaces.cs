using System;
using System.Diagnostics.CodeAnalysis;
using Zenlelio.Micro.Diagnostics;
using CyriTix;

namespace Zenlelio.Micro.Document
{
    /// <summary>
    /// Specifies what data has changed coming from an ImageDataChanged callback
    /// Note that this enumeration is mirrored in natice code - do not change its definition
    /// </summary>
    [SuppressMessage("Microsoft.Usage", "CA2217:DoNotMarkEnumsWithFlags")]
    [Flags]
    public enum DataChangeHints
    {
        /// <summary>
        /// Flag values are mirrored in native code, so each bit position must stay as it is.
        /// </summary>
        None = 0,
        Metadata = 1,
        Bounds = 1 << 1,
        Pixels = 1 << 2,
        Layers = 1 << 3,
        /// <summary>
        /// Measurement covers Bounds, Pixels and Layers plus its own bit 16, so its value is
        /// 2+4+8+16 = 30.
        /// </summary>
        Measurement = Bounds | Pixels | Layers | 1 << 4,
        /// <summary>
        /// All adds Metadata to Measurement: 30 | 1 = 31.
        /// </summary>
        All = Measurement | Metadata,
        ArrayChanged = 1 << 5,
        DimensionCountChanged = 1 << 6,
        DimensionChanged = 1 << 7,
        RepresentationChanged = 1 << 8,
        ObjectChanged = 1 << 9,
        DataReplaced = 1 << 10,
        VisualDataChanged = 1 << 11,
        // Names that callers of another version use: they act as the default
        ImageData = 1 << 12,
        OverlayChanged = 1 << 13,
        // Names that callers of another version use
        MustRedraw = 1 << 14,
        Structure = 1 << 15,
        NewData = 1 << 16,
        SubBlocks = 1 << 17,
        ContentOnly = 1 << 18,
        MassChanged = 1 << 19,
        Data = 1 << 20,
        Configuration = 1 << 21,
        Parameters = 1 << 22,
        LabelAndOverlay = 1 << 23,
        Appearance = 1 << 24,
        Units = 1 << 25,
        Attachment = 1 << 26,
    }

    /// <summary>
    /// Document used for the setup, receiving snapped images and the profile line.
    /// </summary>
    public interface ISetupDocument
    {
        /// <summary>
        /// Raised with the snapped ImageDocument as its event argument.
        /// </summary>
        event EventHandler<ImageDocument> NewSnapImage;

        ImageDocument CurrentSnapedDocument { get; set; }

        double ProfileStartX { get; set; }

        double ProfileStartY { get; set; }

        double ProfileEndX { get; set; }

        double ProfileEndY { get; set; }

        void HandleSnap(ImageDocument imageDocument);
    }
}
