/*
 * Code-behind for a step with one button and the labels ScaleX, ScaleY and phi, registered with
 * ObjectObserver once built.
 */
using System.Windows;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Diagnostics;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Interaction logic for SlideScannerDraftScalingStepControl.xaml
    /// </summary>
    public partial class SlideScannerDraftScalingStepControl : ExtendedUserControl
    {

        public SlideScannerDraftScalingStepControl()
        {
            InitializeComponent();
            ObjectObserver.Instance.Register(this);
        }

        /// <summary>
        /// The XAML Click attribute names this handler, so renaming it breaks the build.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
