/*
 * A ContentControl whose constructor only loads its XAML-defined content through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Controls
{

    public partial class ContainerSettingsControl : ContentControl
    {
        public ContainerSettingsControl()
        {
            InitializeComponent();
        }

    }
}
