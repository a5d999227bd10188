/*
 * Code-behind for the x-axis style panel. Besides loading its XAML layout, it asks the
 * DataContext's active axis view model to raise "CaptionChange" when Return is pressed.
 */
using System;
using System.Windows;

using System.Windows.Controls;
using System.Windows.Input;
using Zenlelio.Micro.Data.Views;

namespace Zenlelio.Micro.Data.Controls
{
    /// <summary>
    /// Interaction logic for XAxisStyleViewControl.xaml
    /// </summary>
    public partial class XAxisStyleViewControl : Zenlelio.Micro.CoreControls.ExtendedUserControl
    {

        public XAxisStyleViewControl()
        {
            InitializeComponent();
        }

        private void AxisCaptionText_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Acts on Return only. The DataContext is cast to ChartViewModel and must be one, and
            // nothing is raised while no axis is active.
            if ((DataContext != null) &&
                (e.Key.Equals(Key.Return) &&
                ((DataContext as ChartViewModel).ActiveAxisViewModel != null))) 
            {
                (DataContext as ChartViewModel).ActiveAxisViewModel.RaisePropertyChanged("CaptionChange");
            }
        }
    }
}
