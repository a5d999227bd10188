/*
 * Connects a clickable overview image to the stage navigation held in DataContext as
 * IScanProfileWizardNavigation. A left click sends the click point and the image's rendered size
 * to MoveStageToPosition. Visibility changes turn position updates on or off. Size changes pass on
 * the new size before asking for a position refresh. Nothing happens when DataContext does not
 * implement the interface.
 */
using System.Windows;
using System.Windows.Input;

using Zenlelio.Micro.Acquisition.Wizards;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Interaction logic for WizardNavigationControl.xaml
    /// </summary>
    public partial class ScanProfileWizardNavigationControl
        : ExtendedUserControl
    {
        public ScanProfileWizardNavigationControl()
        {
            InitializeComponent();

            ObjectObserver.Instance.Register(this);
        }

        private void NavigationImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                IScanProfileWizardNavigation scanProfileWizardNavigation = this.DataContext as IScanProfileWizardNavigation;

                if (scanProfileWizardNavigation != null)
                {
                    // The point is measured from the image's top-left corner, in the same units as
                    // RenderSize. For example, a click at (150, 100) on a 300 by 200 image is the
                    // image's centre.
                    Point pos = e.GetPosition(this.navigationImage);
                    scanProfileWizardNavigation.MoveStageToPosition(pos, this.navigationImage.RenderSize);
                }
            }
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            IScanProfileWizardNavigation scanProfileWizardNavigation = this.DataContext as IScanProfileWizardNavigation;

            if (scanProfileWizardNavigation != null)
            {
                // IsVisible is read from the control itself, so changes in both directions go
                // through this one handler.
                if (this.IsVisible)
                {
                    scanProfileWizardNavigation.EnableNavigationImagePositionUpdates();
                    // trigger update of position when navigation image is shown
                    scanProfileWizardNavigation.UpdateNavigationImagePosition();
                }
                else
                {
                    scanProfileWizardNavigation.DisableNavigationImagePositionUpdates();
                }
            }
        }

        private void NavigationImage_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            IScanProfileWizardNavigation scanProfileWizardNavigation = this.DataContext as IScanProfileWizardNavigation;

            if (scanProfileWizardNavigation != null)
            {
                // The size is set first so that the position update that follows already uses the
                // new dimensions.
                scanProfileWizardNavigation.SetNavigationImageSize(this.navigationImage.RenderSize);
                scanProfileWizardNavigation.UpdateNavigationImagePosition();
            }
        }
    }
}
