/*
 * Code-behind for the rulebook view control; all its layout and bindings come from the XAML markup
 * loaded by InitializeComponent in the constructor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

using Zenlelio.Micro;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.SmartSetup;

namespace Zenlelio.Micro.SmartSetup.Controls
{
    /// <summary>
    /// Interaction logic for RulebookViewControl.xaml
    /// </summary>
    public partial class RulebookViewControl : ViewControl
    {
        public RulebookViewControl()
        {
            InitializeComponent();
        }
    }
}
