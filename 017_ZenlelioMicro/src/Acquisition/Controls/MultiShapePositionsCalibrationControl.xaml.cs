/*
 * Code-behind for the multi-shape positions calibration page: it loads its XAML and registers with
 * ObjectObserver only when TrackUIElements is on.
 */
namespace Zenlelio.Micro.Acquisition.Controls
{
    using System.Windows;

    using Zenlelio.Micro.CoreControls;
    using Zenlelio.Micro.Diagnostics;

    public partial class MultiShapePositionsCalibrationControl : ExtendedUserControl
    {
        #region Constructors and Destructors

        public MultiShapePositionsCalibrationControl()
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
