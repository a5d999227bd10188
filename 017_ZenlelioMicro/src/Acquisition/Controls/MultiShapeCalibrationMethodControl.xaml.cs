/*
 * Code-behind for the tile calibration method page; it loads its XAML and registers the control
 * with ObjectObserver only when that observer tracks UI elements.
 */
namespace Zenlelio.Micro.Acquisition.Controls
{
    using System.Windows;

    using Zenlelio.Micro.CoreControls;
    using Zenlelio.Micro.Diagnostics;

    /// <summary>
    /// Interaction logic for MultiShapeCalibrationMethodControl.xaml
    /// </summary>
    public partial class MultiShapeCalibrationMethodControl : ExtendedUserControl
    {

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MultiShapeCalibrationMethodControl"/> class.
        /// </summary>
        public MultiShapeCalibrationMethodControl()
        {
            this.InitializeComponent();
            
            // With TrackUIElements off, this control is never registered.
            if (ObjectObserver.Instance.TrackUIElements)
            {
                ObjectObserver.Instance.Register(this);
            }
        }

        #endregion Constructors and Destructors
    }
}
