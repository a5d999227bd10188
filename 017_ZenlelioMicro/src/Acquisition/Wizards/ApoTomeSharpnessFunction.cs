/*
 * Wraps a sharpness measurement of the live image as a FunctionBase step. A caller sets the live
 * image, focus region, hardware and camera devices, grating period and grating orientation, then
 * runs the function. ExecuteCore records when the image was acquired and hands all inputs to
 * ApoTomeSharpnessCalculator. The calculated sharpness and profile are then published as
 * SharpnessValue and Profile for the caller to read afterwards.
 */
using System;
using System.Windows;

using Zenlelio.Micro.Devices.ApoTome;
using Zenlelio.Micro.Devices.Cameras;
using CyriTix;

namespace Zenlelio.Micro.Acquisition.Wizards
{
    /// <summary>
    /// Calculates the sharpness value of the live image inside the focus ROI.
    /// </summary>
    public class ApoTomeSharpnessFunction : FunctionBase
    {
        #region Construction
        /// <summary>
        /// Initializes a new instance of the ApoTomeSharpnessFunction class.
        /// </summary>
        public ApoTomeSharpnessFunction()
        {
        }
        #endregion Construction

        #region Properties
        /// <summary>
        /// Gets or sets the LiveImageDocument.
        /// </summary>        
        public ImageDocument LiveImageDocument { get; set; }

        /// <summary>
        /// Gets or sets the focus ROI.
        /// </summary>        
        public Int32Rect FocusRoi { get; set; }

        /// <summary>
        /// Gets or sets the ApoTome Hardware device.
        /// </summary>        
        public ApoTomeHardware ApoTomeHardwareDevice { get; set; }

        /// <summary>
        /// Gets or sets the camera device.
        /// </summary>        
        public Camera CameraDevice { get; set; }


        /// <summary>
        /// Gets or sets the live grating period.
        /// </summary>        
        public double LiveGratingPeriod { get; set; }

        /// <summary>
        /// Gets or sets the effective image grating orientation.
        /// </summary>        
        public ApoTomeGridOrientation EffectiveImageGratingOrientation { get; set; }

        /// <summary>
        /// Gets or sets the output sharpness value.
        /// </summary>        
        public double SharpnessValue { get; set;}

        /// <summary>
        /// Gets or sets the profile array.
        /// </summary>        
        public double[] Profile { get; set; }

        /// <summary>
        /// Gets or sets the AcquisitionTime
        /// </summary>
        public DateTime AcquisitionTime { get; set; }
        #endregion Properties

        #region FunctionBase overrides
        /// <summary>
        /// Executes the core functionality of this function.
        /// </summary>
        protected override void ExecuteCore()
        {
            // LiveImageDocument must be set before execution; the accessor is used here only to
            // copy the image's acquisition time, which lets the sharpness result be matched to the
            // frame it came from.
            ImageAccessor liveImageAccessor = LiveImageDocument.CreateAccessor();
            AcquisitionTime = liveImageAccessor.AcquisitionTime;

            // A new calculator is built on every run from the current property values, so changes
            // to the ROI, period or orientation take effect on the next execution.
            var calculator = new ApoTomeSharpnessCalculator(LiveImageDocument, FocusRoi, ApoTomeHardwareDevice, CameraDevice, LiveGratingPeriod, EffectiveImageGratingOrientation);

            // The calculator's out parameter must assign profile, so this one-element array is
            // always replaced by the calculator's own array.
            double[] profile = new double[1];
            double outputSharpness;

            calculator.GetSharpnessValue(out outputSharpness, out profile);

            // Both outputs are stored only after the calculation returns, so if it throws, the
            // previous SharpnessValue and Profile stay in place.
            SharpnessValue = outputSharpness;
            Profile = profile;
        }
        #endregion FunctionBase overrides
    }
}
