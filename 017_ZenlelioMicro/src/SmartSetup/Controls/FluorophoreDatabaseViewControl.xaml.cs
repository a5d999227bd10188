/*
 * Code-behind for a view control whose layout is defined in XAML; the constructor only loads that
 * markup through InitializeComponent.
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
    public partial class FluorophoreDatabaseViewControl : ViewControl
    {
        public FluorophoreDatabaseViewControl()
        {
          InitializeComponent();
        }
    }
}
