/*
 * Code-behind for the 2.5D series preview control; apart from loading its markup through
 * InitializeComponent it adds no behavior of its own.
 */
using System.Windows;
using System.Windows.Controls;

using Zenlelio.Micro.Application;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Interfaces;

namespace CyriTix.Controls
{
    /// <summary>
    /// Interaction logic for Image2_5dSeriesPreviewControl.xaml
    /// </summary>
    public partial class Image2_5dSeriesPreviewControl : ExtendedUserControl
    {
        public Image2_5dSeriesPreviewControl()
        {
            InitializeComponent();
        }
    }
}
