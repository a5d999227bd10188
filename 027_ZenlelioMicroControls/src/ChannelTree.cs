/*
 * Observable collection of ChannelItem nodes, the type of each item's SubService children.
 */
namespace Zenlelio.Micro.Controls
{
    using System.Collections.ObjectModel;

    public class ChannelTree : ObservableCollection<ChannelItem>
    {
    }
}
