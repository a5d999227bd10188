/*
 * Specimen panel where double-clicking a list item adds its channel contrast to the collection
 * behind selectedChannelContrastsListView, and a delete click removes that list's selected entry.
 * Both handlers edit the ObservableCollection itself, so the bound view updates through its change
 * notifications.
 */
namespace Zenlelio.Micro.Devices.Mtb.Controls
{
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using Zenlelio.Micro.CoreControls;
    using Zenlelio.Micro.LM;

    /// <summary>
    /// Interaction logic for SpecimenControl.xaml
    /// </summary>
    public partial class SpecimenControl
    {
        public SpecimenControl()
        {
            this.InitializeComponent();
        }

        private void Item_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            ObservableCollection<ChannelContrastObject> selectedContrasts =
                this.selectedChannelContrastsListView.ItemsSource as ObservableCollection<ChannelContrastObject>;
            ListBoxItem item = sender as ListBoxItem;
            ChannelContrastObject contrast = item.Content as ChannelContrastObject;
            if (contrast != null)
            {
                // Contains guards against duplicates: double-clicking a contrast that is already
                // selected leaves the collection unchanged.
                if (!selectedContrasts.Contains(contrast))
                    selectedContrasts.Add(contrast);
            }
        }

        private void DeleteItem_Click(object sender, RoutedEventArgs e)
        {
            ObservableCollection<ChannelContrastObject> col0 =
                this.selectedChannelContrastsListView.ItemsSource as ObservableCollection<ChannelContrastObject>;
            ChannelContrastObject chObj =
                ((ExtendedListView)this.selectedChannelContrastsListView).SelectedItem as ChannelContrastObject;
            // Remove returns false and changes nothing when nothing is selected.
            col0.Remove(chObj);
        }
    }
}
