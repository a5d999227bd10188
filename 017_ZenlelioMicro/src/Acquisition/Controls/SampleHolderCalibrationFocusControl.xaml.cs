/*
 * Hosts the focus tile of the sample-holder calibration wizard, with its content built from XAML.
 * When tracking of UI elements is on, the constructor registers the finished control with the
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
    /// Interaction logic for SampleHolderCalibrationFocusControl.xaml
    /// </summary>
    public partial class SampleHolderCalibrationFocusControl : ExtendedUserControl
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the SampleHolderCalibrationFocusControl class.
        /// </summary>
        public SampleHolderCalibrationFocusControl()
        {
            InitializeComponent();

            // The tracking setting is checked for each instance at construction time. Switching
            // tracking on later does not register controls that already exist.
            if (ObjectObserver.Instance.TrackUIElements)
            {
                ObjectObserver.Instance.Register(this);
            }
        }

        #endregion Constructors
    } // SampleHolderCalibrationFocusControl

} // Zenlelio.Micro.Acquisition.Controls
