/*
 * Code-behind for a view control whose content is declared in XAML; the constructor does nothing
 * beyond loading it with InitializeComponent.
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
    public partial class SpectralDatabaseViewControl : ViewControl
    {
        public SpectralDatabaseViewControl()
        {
          InitializeComponent();
        }

    }
}
