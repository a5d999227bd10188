/*
 * Hosts the stage-calibration view of the sample-holder calibration wizard; all layout and
 * bindings come from its XAML. The constructor builds that content first and then, only when
 * tracking of UI elements is switched on, registers the finished control with the shared object
 * observer.
 */
namespace Zenlelio.Micro.Acquisition.Controls
{
    using System.Media;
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
    /// Interaction logic for SampleHolderStageCalibrationControl.xaml
    /// </summary>
    public partial class SampleHolderStageCalibrationControl : ExtendedUserControl
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the SampleHolderStageCalibrationControl class.
        /// </summary>
        public SampleHolderStageCalibrationControl()
        {
            InitializeComponent();

            // The registration is optional. It runs after InitializeComponent, so the observer
            // only ever receives a control whose XAML tree is already built.
            if (ObjectObserver.Instance.TrackUIElements)
            {
                ObjectObserver.Instance.Register(this);
            }
        }

        #endregion Constructors
    } // SampleHolderStageCalibrationControl

} // Zenlelio.Micro.Acquisition.Controls
