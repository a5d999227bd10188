// Stand-in for ChannelSelector of the absent control library Zenlelio.Micro.CoreControls: a choice of one channel.
using System.Windows.Controls;

namespace Zenlelio.Micro.CoreControls
{
    public class ChannelSelector : ComboBox
    {
    }
}
