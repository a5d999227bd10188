/*
 * Observable list of color items plus a SelectedItem slot that raises no notification and need not
 * be one of the list's members.
 */
namespace Zenlelio.Micro.Controls
{
    using System.Collections.ObjectModel;

    public class ChannelColorList : ObservableCollection<ChannelColorItem>
    {
        private ChannelColorItem selectedItem;

        public ChannelColorItem SelectedItem
        {
            get
            {
                return selectedItem;
            }
            set
            {
                selectedItem = value;
            }
        }
    }
}
