/*
 * Code-behind for a dialog control that only builds its XAML-defined content on construction and
 * adds no behaviour of its own.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.CoreControls;
using CyriTix.ViewModels;

namespace CyriTix.Controls
{
    public partial class ScalingDialogControl : ExtendedUserControl
    {
        public ScalingDialogControl()
        {
            InitializeComponent();
        }
    }
}
