/*
 * Draws a horizontal color band for the wavelength window from CenterWaveLength minus half of
 * BandWidth to CenterWaveLength plus half of it. Changing either property, or the size of the
 * control, calls UpdateStyle. UpdateStyle clears the canvas and adds one rectangle that covers it,
 * filled by SpectraBrush with one gradient stop per unit step of wavelength.
 */
using System.Windows.Controls;
using Zenlelio.Micro.Controls;
using System.Windows.Media;
using System.Windows;
using Zenlelio.Micro.Controls.Util;
using System.Windows.Shapes;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// ZisRainbowBar.xaml 的交互逻辑
    /// </summary>
    public partial class ZisRainbowBar : UserControl
    {
        public ZisRainbowBar()
        {
            InitializeComponent();
        }

        // properties
        public static readonly DependencyProperty CenterWaveLengthProperty =
            DependencyProperty.Register("CenterWaveLength", typeof(double), typeof(ZisRainbowBar),
                new UIPropertyMetadata(800.0, new PropertyChangedCallback(StyleChanged)));

        public double CenterWaveLength
        {
            get { return (double)GetValue(CenterWaveLengthProperty); }
            set { SetValue(CenterWaveLengthProperty, value); }
        }

        public static readonly DependencyProperty BandWidthProperty =
            DependencyProperty.Register("BandWidth", typeof(double), typeof(ZisRainbowBar),
                new UIPropertyMetadata(500.0, new PropertyChangedCallback(StyleChanged)));

        public double BandWidth
        {
            get { return (double)GetValue(BandWidthProperty); }
            set { SetValue(BandWidthProperty, value); }
        }

        /// <summary>
        /// This one callback serves both properties, so either change redraws the band at once.
        /// </summary>
        private static void StyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ZisRainbowBar target = d as ZisRainbowBar;
            target.UpdateStyle();
        }

        /// <summary>
        /// The rectangle takes the canvas's actual size, so each resize must rebuild it.
        /// </summary>
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateStyle();
        }

        private void UpdateStyle()
        {
            double minimum = CenterWaveLength - BandWidth/2;
            double maximum = CenterWaveLength + BandWidth/2;

            double width = canvas.ActualWidth;
            double height = canvas.ActualHeight;

            // Clearing comes first, so an early return or a rejected range leaves the canvas empty
            // rather than showing an old band.
            canvas.Children.Clear();

            // The canvas reports zero actual size until layout has run, so nothing is drawn before
            // then.
            if (width < 1.0 || height < 1.0)
                return;

            // The span must be more than 2 and less than 10000, which caps the number of gradient
            // stops.
            if (maximum > minimum + 2.0 && maximum - minimum < 10000.0)
            {
                Rectangle rectangle = new Rectangle();
                rectangle.Margin = new Thickness(0);
                rectangle.Width = width;
                rectangle.Height = height;
                rectangle.Fill = SpectraBrush(minimum, maximum);

                canvas.Children.Add(rectangle);
            }
        }


        private LinearGradientBrush SpectraBrush(double minimum, double maximum)
        {
            GradientStopCollection stops = new GradientStopCollection();

            LinearGradientBrush brush = new LinearGradientBrush();
            brush.StartPoint = new Point(0, 0);
            brush.EndPoint = new Point(1, 0);

            if (maximum > minimum + 2.0 && maximum - minimum < 10000.0)
            {
                for (double i = minimum; i < maximum; i++)
                {
                    // This maps wavelengths to 0 through 1. With the defaults of 800 and 500, the
                    // window is 550 to 1050: i=550 gives 0 and i=1049 gives 499/499=1.
                    double p = (i - minimum) / (maximum - minimum - 1.0);

                    // Values at or below 100 or at or above 1200 are black. Others index the table
                    // at i-100, so 550 reads entry 450.
                    if (i <= 100.0 || i >= 1200.00)
                        stops.Add(new GradientStop(Color.FromRgb(0, 0, 0), p));
                    else
                        stops.Add(new GradientStop(
                            SpectraTableTool.color_table[(int)(i - 100.0)], p));
                }
            }

        brush.GradientStops = stops;

            return brush;
        }
    }
}
