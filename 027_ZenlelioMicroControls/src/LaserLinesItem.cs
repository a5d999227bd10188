/*
 * Positions this element on a Canvas at the horizontal pixel that matches one wavelength within a
 * window around a center wavelength. The window comes from CenterWaveLength and BandWidth, and the
 * element's Canvas.Left is interpolated linearly between MinPixel and MaxPixel. Construction,
 * every dependency property change and each render-size change rerun the same calculation. The
 * element hides itself when its wavelength lies outside the window.
 */
using System.Windows.Controls;
using System.Windows;

namespace Zenlelio.Micro.Controls
{
    public class LaserLinesItem : Grid
    {
        #region Dependency properties
        public static readonly DependencyProperty LaserLineProperty =
    DependencyProperty.Register("LaserLine", typeof(double), typeof(LaserLinesItem), new UIPropertyMetadata(new PropertyChangedCallback(StyleChanged)));

        public static readonly DependencyProperty MinWaveLengthProperty =
            DependencyProperty.Register("MinWaveLength", typeof(double), typeof(LaserLinesItem), new UIPropertyMetadata(new PropertyChangedCallback(StyleChanged)));
        public static readonly DependencyProperty MaxWaveLengthProperty =
            DependencyProperty.Register("MaxWaveLength", typeof(double), typeof(LaserLinesItem), new UIPropertyMetadata(new PropertyChangedCallback(StyleChanged)));
        public static readonly DependencyProperty CenterWaveLengthProperty =
            DependencyProperty.Register("CenterWaveLength", typeof(double), typeof(LaserLinesItem), new UIPropertyMetadata(new PropertyChangedCallback(StyleChanged)));
        public static readonly DependencyProperty BandWidthProperty =
            DependencyProperty.Register("BandWidth", typeof(double), typeof(LaserLinesItem), new UIPropertyMetadata(new PropertyChangedCallback(StyleChanged)));
        public static readonly DependencyProperty MinPixelProperty =
    DependencyProperty.Register("MinPixel", typeof(double), typeof(LaserLinesItem), new UIPropertyMetadata(new PropertyChangedCallback(StyleChanged)));
        public static readonly DependencyProperty MaxPixelProperty =
            DependencyProperty.Register("MaxPixel", typeof(double), typeof(LaserLinesItem), new UIPropertyMetadata(new PropertyChangedCallback(StyleChanged)));
        #endregion
        #region Dependency property handler
        /// <summary>
        /// Shared callback for all seven properties, so any change leads back to CalcPosition,
        /// including a change to the derived MinWaveLength and MaxWaveLength written by
        /// CalcPosition itself.
        /// </summary>
        private static void StyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LaserLinesItem)d).UpdateStyle(e.Property.Name);
        }
        public LaserLinesItem()
        {
            // With every property still at its default of zero the span is zero, so this first run
            // returns before touching the children or the visibility.
            this.CalcPosition();
        }
        private void UpdateStyle(string Name)
        {
            this.CalcPosition();
            this.SnapsToDevicePixels = false;
        }

        private void CalcPosition()
        {
            // Any externally set MinWaveLength or MaxWaveLength is overwritten here. Each
            // assignment that changes a value re-enters CalcPosition through StyleChanged; the
            // nested run computes the same values, which raise no further callback, so the
            // recursion ends. Example: center 500 and bandwidth 100 give a window of 450 to 550.
            MinWaveLength = CenterWaveLength - BandWidth / 2;
            MaxWaveLength = CenterWaveLength + BandWidth / 2;

            // A zero-width window returns early, leaving the previous children, position and
            // visibility as they were.
            if (MaxWaveLength - MinWaveLength == 0)
                return;
            Children.Clear();
            if (MaxWaveLength - MinWaveLength != 0 && LaserLine >= MinWaveLength && LaserLine <= MaxWaveLength)
            {
                Canvas.SetLeft(this, MinPixel + (MaxPixel - MinPixel) / (MaxWaveLength - MinWaveLength) * (LaserLine - MinWaveLength));
                Margin = new Thickness(0, -2, 0, -2);
                Visibility = Visibility.Visible;
            }
            else
            {
                // Hidden rather than Collapsed, so the element keeps its layout slot.
                Visibility = Visibility.Hidden;
            }
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            CalcPosition();
        }
        #endregion
        public double LaserLine
        {
            get { return (double)GetValue(LaserLineProperty); }
            set { SetValue(LaserLineProperty, value); }
        }
        public double CenterWaveLength
        {
            get { return (double)GetValue(CenterWaveLengthProperty); }
            set { SetValue(CenterWaveLengthProperty, value); }
        }
        public double BandWidth
        {
            get { return (double)GetValue(BandWidthProperty); }
            set { SetValue(BandWidthProperty, value); }
        }
        public double MinWaveLength
        {
            get { return (double)GetValue(MinWaveLengthProperty); }
            set { SetValue(MinWaveLengthProperty, value); }
        }
        public double MaxWaveLength
        {
            get { return (double)GetValue(MaxWaveLengthProperty); }
            set { SetValue(MaxWaveLengthProperty, value); }
        }
        public double MinPixel
        {
            get { return (double)GetValue(MinPixelProperty); }
            set { SetValue(MinPixelProperty, value); }
        }
        public double MaxPixel
        {
            get { return (double)GetValue(MaxPixelProperty); }
            set { SetValue(MaxPixelProperty, value); }
        }
    }
}
