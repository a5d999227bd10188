/*
 * Code-behind for the white balance panel that publishes IsWhiteOffsetVisible for bindings. The
 * value depends on the showChannels check box. Its handlers raise PropertyChanged when that box is
 * checked, unchecked or changes visibility, so bindings re-read the value.
 */
using System.ComponentModel;
using Zenlelio.Micro.Devices;
using System.Windows;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Devices.Cameras.Controls
{
    /// <summary>
    /// Interaction logic for CameraWhiteBalanceControl.xaml
    /// </summary>
    [SupportsAdvancedMode(true)]
    public partial class CameraWhiteBalanceControl : Zenlelio.Micro.CoreControls.ExtendedUserControl, INotifyPropertyChanged
    {
        #region Constructors

        public CameraWhiteBalanceControl()
        {
            this.InitializeComponent();

            this.showChannels.Checked += new RoutedEventHandler(ShowChannels_CheckedChanged);
            this.showChannels.Unchecked += new RoutedEventHandler(ShowChannels_CheckedChanged);
            this.showChannels.IsVisibleChanged += new DependencyPropertyChangedEventHandler(ShowChannels_IsVisibleChanged);
        }

        #endregion

        #region Public Methods and Properties
        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsWhiteOffsetVisible
        {
            get
            {
                // IsVisible is also false when an ancestor such as the AdvancedContent hides the
                // box; the offset then counts as visible whatever the check state.
                if (!showChannels.IsVisible)
                {
                    return true;
                }
                bool? isChecked = showChannels.IsChecked;
                // Only a visible, checked box gives false. Unchecked or null gives true, because
                // GetValueOrDefault returns false for null.
                return !isChecked.GetValueOrDefault() || !isChecked.HasValue;
            }
        }
        #endregion

        #region Private Methods

        private void ShowChannels_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            OnPropertyChanged("IsWhiteOffsetVisible");
        }

        private void ShowChannels_CheckedChanged(object sender, RoutedEventArgs e)
        {
            OnPropertyChanged("IsWhiteOffsetVisible");
        }

        private void OnPropertyChanged(string propertyName)
        {
            // The null check skips raising the event when nothing is subscribed.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
