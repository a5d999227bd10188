/*
 * Hosts the measurement option check boxes, the name field, the format bar and the view toggles;
 * its code only loads the XAML layout.
 */
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.Analyzing.Controls
{
    /// <summary>
    /// Interaction logic for Image2dMeasureOptionsControl.xaml
    /// </summary>
    public partial class Image2dMeasureOptionsControl : ExtendedUserControl
    {

        #region constructors

        public Image2dMeasureOptionsControl()
        {
            InitializeComponent();
        }

        #endregion constructors

    }
}
