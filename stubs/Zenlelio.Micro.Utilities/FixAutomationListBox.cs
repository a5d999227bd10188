// Stand-in for the utility library's FixAutomationListBox: a list box that UI automation sees as one element, so that automation clients do not walk (and realize) every item.
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace Zenlelio.Micro.Utilities
{
    public class FixAutomationListBox : ListBox
    {
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new FrameworkElementAutomationPeer(this);
        }
    }
}
