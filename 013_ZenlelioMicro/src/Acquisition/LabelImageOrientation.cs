using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition
{
    /// <summary>
    /// Definition of the rotations for the label image
    /// </summary>
    public enum LabelImageOrientation
    {
        /// <summary>
        /// Original- the original image
        /// </summary>
        Original,
        /// <summary>
        /// UseBarcodeOrientation- measure orientation from barcode
        /// </summary>
        UseBarcodeOrientation,
        /// <summary>
        /// Rotate90CW- turn image 90° clockwise
        /// </summary>
        Rotate90CW,
        /// <summary>
        /// Rotate180- turn image 180°
        /// </summary>
        Rotate180,
        /// <summary>
        /// Rotate90CCW- turn image 90° counter clockwise
        /// </summary>
        Rotate90CCW
    }
}
