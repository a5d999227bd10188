/*
 * Code-behind for the over-time 2.5D series control; construction only loads its markup through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.CoreControls;

namespace CyriTix.Controls
{
    public partial class Image2_5dOverTimeSeriesControl : ExtendedUserControl
    {
        public Image2_5dOverTimeSeriesControl()
        {
            InitializeComponent();
        }
    }
}
