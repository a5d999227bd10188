/*
 * Observable collection of LaserLineItem entries, the type of ChannelItem.LaserLines.
 */
namespace Zenlelio.Micro.Controls
{
    using System.Collections.ObjectModel;
    public class LaserLineList : ObservableCollection<LaserLineItem>
    {
    }
}
