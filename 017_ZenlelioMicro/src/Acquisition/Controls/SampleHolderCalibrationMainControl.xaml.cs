/*
 * Code-behind for the main sample holder calibration page; it loads its XAML and registers the
 * control with ObjectObserver only when TrackUIElements is on.
 */
namespace Zenlelio.Micro.Acquisition.Controls
{
    using System.Windows;

    using Zenlelio.Micro.CoreControls;
    using Zenlelio.Micro.Diagnostics;

    /// <summary>
    /// Interaction logic for SampleHolderCalibrationMainControl.xaml
    /// </summary>
    public partial class SampleHolderCalibrationMainControl : ExtendedUserControl
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SampleHolderCalibrationMainControl"/> class.
        /// </summary>
        public SampleHolderCalibrationMainControl()
        {
            this.InitializeComponent();
            if (ObjectObserver.Instance.TrackUIElements)
            {
                ObjectObserver.Instance.Register(this);
            }
        }

        
        #endregion
    }
}
