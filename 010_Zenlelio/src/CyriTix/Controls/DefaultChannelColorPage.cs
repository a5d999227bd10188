/*
 * The page of the channel colour popup for the default channel colours (shown in Default mode
 * when the popup does not serve as the standard colour chooser); like StandardChannelColorPage it
 * holds no elements of its own.
 */
using System.Windows.Controls;

namespace CyriTix.Controls
{
    public class DefaultChannelColorPage : UserControl
    {
    }
}
