/*
 * Code-behind for the sample holder reference point calibration page; it loads its XAML and
 * registers the control with ObjectObserver only when that observer tracks UI elements.
 */
namespace Zenlelio.Micro.Acquisition.Controls
{
    using System.Windows;

    using Zenlelio.Micro.CoreControls;
    using Zenlelio.Micro.Diagnostics;

    /// <summary>
    /// Interaction logic for SampleHolderReferencePointCalibrationControl.xaml
    /// </summary>
    public partial class SampleHolderReferencePointCalibrationControl : ExtendedUserControl
    {
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SampleHolderReferencePointCalibrationControl"/> class.
        /// </summary>
        public SampleHolderReferencePointCalibrationControl()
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
