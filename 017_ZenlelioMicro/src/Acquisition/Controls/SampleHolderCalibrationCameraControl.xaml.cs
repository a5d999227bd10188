/*
 * Hosts the camera tile of the sample-holder calibration wizard, with its content built from XAML.
 * When tracking of UI elements is on, the constructor also registers the finished control with the
 * shared object observer.
 */
namespace Zenlelio.Micro.Acquisition.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;

    using Zenlelio.Micro.Processing;
    using Zenlelio.Micro.CoreControls;
    using Zenlelio.Micro.Diagnostics;
    using Zenlelio.Micro.GUI;
    using CyriTix;
    using Zenlelio.Micro.Acquisition.Wizards;

    /// <summary>
    /// Interaction logic for SampleHolderCalibrationCameraControl.xaml
    /// </summary>
    public partial class SampleHolderCalibrationCameraControl : ExtendedUserControl
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the SampleHolderCalibrationCameraControl class.
        /// </summary>
        public SampleHolderCalibrationCameraControl()
        {
            InitializeComponent();

            // Registration is conditional on the tracking setting and happens after
            // InitializeComponent, so only a fully built control is registered.
            if (ObjectObserver.Instance.TrackUIElements)
            {
                ObjectObserver.Instance.Register(this);
            }
        }

        #endregion Constructors
    } // SampleHolderCalibrationCameraControl

} // Zenlelio.Micro.Acquisition.Controls
