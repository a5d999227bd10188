/*
 * Code-behind for the imaging setup control: besides loading the XAML, it selects in
 * ChannelsListBox whatever item is the data context of the control that received focus.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Acquisition.Controls
{
    /// <summary>
    /// Interaction logic for ImagingSetupControl.xaml
    /// </summary>

    public partial class ImagingSetupControl : Zenlelio.Micro.CoreControls.ExtendedUserControl
    {        
        public ImagingSetupControl()
        {
            this.InitializeComponent();
        }

        private void OnGotFocus(object sender, RoutedEventArgs args)
        {
            ChannelsListBox.SelectedItem = ((Control)args.Source).DataContext;
        }
    }
}
