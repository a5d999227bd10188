/*
 * Code-behind for the start/stop 2.5D series control, which only loads its markup and exposes zoom
 * bounds as the double dependency properties MinZoom and MaxZoom.
 */
using System.Windows;
using Zenlelio.Micro.CoreControls;

namespace CyriTix.Controls
{
    public partial class Image2_5dStartStopSeriesControl : ExtendedUserControl
    {
        public Image2_5dStartStopSeriesControl()
        {
            InitializeComponent();
        }

        public double MinZoom
        {
            get { return (double)GetValue(MinZoomProperty); }
            set { SetValue(MinZoomProperty, value); }
        }

        /// <summary>
        /// Defaults to 1.0 with no metadata options, so a change does not by itself trigger
        /// measure, arrange or render.
        /// </summary>
        public static readonly DependencyProperty MinZoomProperty =
        DependencyProperty.Register("MinZoom", typeof(double), typeof(Image2_5dStartStopSeriesControl), new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.None));

        public double MaxZoom
        {
            get { return (double)GetValue(MaxZoomProperty); }
            set { SetValue(MaxZoomProperty, value); }
        }

        /// <summary>
        /// Defaults to 2000.0. The two properties are registered independently, with no change or
        /// coercion callback linking them.
        /// </summary>
        public static readonly DependencyProperty MaxZoomProperty =
        DependencyProperty.Register("MaxZoom", typeof(double), typeof(Image2_5dStartStopSeriesControl), new FrameworkPropertyMetadata(2000.0, FrameworkPropertyMetadataOptions.None));
    }
}
