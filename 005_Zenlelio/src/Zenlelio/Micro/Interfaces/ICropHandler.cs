using System;

namespace Zenlelio.Micro.Interfaces
{
    /// <summary>
    /// Crop rectangle settings, given as offset, size and rotation.
    /// </summary>
    public interface ICropHandler
    {
        /// <summary>
        /// Gets and set the offset in x
        /// </summary>
        double OffsetX
        {
            get;
            set;
        }

        /// <summary>
        /// Gets and sets the offset in y
        /// </summary>
        double OffsetY
        {
            get;
            set;
        }

        /// <summary>
        /// Gets and sets the size in x
        /// </summary>
        double SizeX
        {
            get;
            set;
        }

        /// <summary>
        /// Gets and sets the size in y
        /// </summary>
        double SizeY
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the rotation around the crosspoint
        /// </summary>
        double Rotation
        {
            get;
            set;
        }

        /// <summary>
        /// Raised when any of the crop settings changes, so listeners can read the new values.
        /// </summary>
        event EventHandler CropSettingsChanged;
    }
}
