/*
 * Code-behind for the x-axis scaling panel; an ExtendedUserControl whose constructor only builds
 * the XAML-declared layout.
 */
using System.Windows;

using System.Windows.Controls;
using Zenlelio.Micro.Data.Views;

namespace Zenlelio.Micro.Data.Controls
{
    /// <summary>
    /// Interaction logic for XAxisScalingViewControl.xaml
    /// </summary>
    public partial class XAxisScalingViewControl : Zenlelio.Micro.CoreControls.ExtendedUserControl
    {
       
        public XAxisScalingViewControl()
        {
            InitializeComponent();
        }


    }
}
