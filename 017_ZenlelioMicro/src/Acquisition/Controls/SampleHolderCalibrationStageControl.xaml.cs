/*
 * Hosts the stage tile of the sample-holder calibration wizard, with its content built from XAML.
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
    /// Interaction logic for SampleHolderCalibrationStageControl.xaml
    /// </summary>
    public partial class SampleHolderCalibrationStageControl : ExtendedUserControl
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the SampleHolderCalibrationStageControl class.
        /// </summary>
        public SampleHolderCalibrationStageControl()
        {
            InitializeComponent();

            // The check is made once per instance at construction, after the XAML content exists.
            if (ObjectObserver.Instance.TrackUIElements)
            {
                ObjectObserver.Instance.Register(this);
            }
        }

        #endregion Constructors
    } // SampleHolderCalibrationStageControl

} // Zenlelio.Micro.Acquisition.Controls
