using System.Windows;
using System;
using System.Linq;

namespace Zenlelio.Micro.Interfaces
{
    /// <summary>
    /// A view that can be cropped.
    /// </summary>
    public interface ICropTarget
    {
        /// <summary>
        /// Identifies the target component.
        /// </summary>
        ComponentId ComponentId
        {
            get;
        }

        string Name
        {
            get;
        }

        /// <summary>
        /// Get or set the scaled image rectangle of the data source in screen coordinates
        /// </summary>
        Rect ScaledImageRectangle
        {
            get;
            set;
        }

        /// <summary>
        /// Gets max image scaled size in screen coordinates.
        /// Used to check for cropping constraints.
        /// </summary>
        Size ScaledMaxImageSize
        {
            // Has no setter; it is a limit that cropping must stay within.
            get;
        }

        /// <summary>
        /// true, if this crop target could handle a rotation
        /// </summary>
        bool CanRotate
        {
            get;
        }
        
        /// <summary>
        /// Rotation in degrees from -180 to 180.
        /// </summary>
        double Rotation
        {
            // Only meaningful when CanRotate is true.
            get;
            set;
        }

        /// <summary>
        /// do the crop
        /// </summary>
        void ApplyCrop();

        /// <summary>
        /// Raised when the target's crop settings change, so a handler can resynchronise.
        /// </summary>
        event EventHandler CropTargetSettingsChanged;
    }
}
