/*
 * Code-behind for a view control built entirely from XAML; constructing it just runs
 * InitializeComponent to load the markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Windows.Markup;

using Zenlelio.Micro;
using Zenlelio.Micro.CoreControls;

namespace Zenlelio.Micro.SmartSetup.Controls
{
    public partial class SmartSetupViewControl : ViewControl
    {
        public SmartSetupViewControl()
        {
            InitializeComponent();
        }
    }
}
