/*
 * Positions and sizes a combo box on its parent Canvas so that it spans the range from
 * WaveLengthStart to WaveLengthEnd against a pixel scale. The visible window is CenterWaveLength
 * plus or minus half of BandWidth, mapped linearly onto MinPixel to MaxPixel. CalcPosition sets
 * the left edge, top and height, and CalcWidth then reads that left edge to set the width and
 * right edge, so the two must run in this order. Results that are out of range or too narrow are
 * clamped and shown dimmed at 30 percent opacity.
 */
using System;
using System.Windows.Controls;
using System.Windows;

namespace Zenlelio.Micro.Controls
{
    public class RangeComboBox : ComboBox
    {
        /// <summary>
        /// Smallest width in pixels; narrower results are widened to this and dimmed.
        /// </summary>
        private const double minWidth = 10;
        public static readonly DependencyProperty CenterWaveLengthProperty =
            DependencyProperty.Register("CenterWaveLength", typeof(double), typeof(RangeComboBox), new UIPropertyMetadata(new PropertyChangedCallback(StyleChanged)));
        public static readonly DependencyProperty BandWidthProperty =
            DependencyProperty.Register("BandWidth", typeof(double), typeof(RangeComboBox), new UIPropertyMetadata(new PropertyChangedCallback(StyleChanged)));
        public static readonly DependencyProperty MinPixelProperty =
            DependencyProperty.Register("MinPixel", typeof(double), typeof(RangeComboBox), new UIPropertyMetadata(new PropertyChangedCallback(StyleChanged)));
        public static readonly DependencyProperty MaxPixelProperty =
            DependencyProperty.Register("MaxPixel", typeof(double), typeof(RangeComboBox), new UIPropertyMetadata(new PropertyChangedCallback(StyleChanged)));
        public static readonly DependencyProperty WaveLengthStartProperty =
            DependencyProperty.Register("WaveLengthStart", typeof(double), typeof(RangeComboBox), new UIPropertyMetadata(new PropertyChangedCallback(StyleChanged)));
        public static readonly DependencyProperty WaveLengthEndProperty =
            DependencyProperty.Register("WaveLengthEnd", typeof(double), typeof(RangeComboBox), new UIPropertyMetadata(new PropertyChangedCallback(StyleChanged)));

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
        }

        private static void StyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RangeComboBox)d).UpdateStyle();
        }
        /// <summary>
        /// Assigning from code recalculates here and also through StyleChanged when the value
        /// changes. Bindings and styles set the value directly and reach only the callback, which
        /// resets the opacity first.
        /// </summary>
        public double CenterWaveLength
        {
            get { return (double)GetValue(CenterWaveLengthProperty); }
            set
            {
                SetValue(CenterWaveLengthProperty, value);
                CalcPosition();
                CalcWidth();
            }
        }
        public double BandWidth
        {
            get { return (double)GetValue(BandWidthProperty); }
            set
            {
                SetValue(BandWidthProperty, value);
                CalcPosition();
                CalcWidth();
            }
        }
        public double WaveLengthStart
        {
            get { return (double)GetValue(WaveLengthStartProperty); }
            set
            {
                SetValue(WaveLengthStartProperty, value);
                CalcPosition();
                CalcWidth();
            }
        }

        public double WaveLengthEnd
        {
            get { return (double)GetValue(WaveLengthEndProperty); }
            set
            {
                SetValue(WaveLengthEndProperty, value);
                CalcPosition();
                CalcWidth();
            }
        }
        public double MinPixel
        {
            get { return (double)GetValue(MinPixelProperty); }
            set
            {
                SetValue(MinPixelProperty, value);
                CalcPosition();
                CalcWidth();
            }
        }
        public double MaxPixel
        {
            get { return (double)GetValue(MaxPixelProperty); }
            set
            {
                SetValue(MaxPixelProperty, value);
                CalcPosition();
                CalcWidth();
            }
        }
        private void UpdateStyle()
        {
            // Clearing the dimmed state first means the opacity reflects only the checks in the
            // recalculation that follows.
            ResetValid();
            this.SnapsToDevicePixels = false;
            CalcPosition();
            CalcWidth();
        }

        private void ResetValid()
        {
            Opacity = 1.0;
        }

        private void MakeInvalid()
        {
            Opacity = 0.3;
        }

        public RangeComboBox()
        {
            LayoutUpdated += new EventHandler(RangeComboBox_LayoutUpdated);
        }

        private void RangeComboBox_LayoutUpdated(object sender, EventArgs e)
        {
        }

        private void CalcPosition()
        {
            // Example: center 500, bandwidth 100, start 460, end 520 and pixels 0 to 1000 give a
            // window of 450 to 550 and a left edge of 0 + 1000 / 100 * (460 - 450) = 100.
            double MinWaveLength = CenterWaveLength - BandWidth / 2;
            double MaxWaveLength = CenterWaveLength + BandWidth / 2;
            double MinHitWave = WaveLengthStart;
            double MaxHitWave = WaveLengthEnd;
            // A zero bandwidth gets a 20-unit window starting at the center, and in that case the
            // start is not clamped to the window here.
            if (MaxWaveLength - MinWaveLength == 0)
            {
                MaxWaveLength = MinWaveLength + 20;
            }
            else
            {
                if (MaxHitWave > MaxWaveLength)
                    MaxHitWave = MaxWaveLength;

                if (MinHitWave < MinWaveLength)
                    MinHitWave = MinWaveLength;
            }
            try
            {
                if (MaxWaveLength - MinWaveLength > 0)
                    Canvas.SetLeft(this, MinPixel + (MaxPixel - MinPixel) / (MaxWaveLength - MinWaveLength) * (MinHitWave - MinWaveLength));

                // When the span is negative the earlier Canvas.Left is kept. A left edge below
                // zero is pinned to zero and dimmed.
                if (Canvas.GetLeft(this) < 0)
                {
                    Canvas.SetLeft(this, 0);
                    MakeInvalid();
                }
                Canvas.SetTop(this, 0);
                // When Parent is not a Canvas this dereference throws, and the empty catch skips
                // setting the bottom and the height.
                Canvas.SetBottom(this, (Parent as Canvas).ActualHeight - 4);
                // Height is the canvas height less 4 pixels and never goes below zero.
                if ((Parent as Canvas).ActualHeight >= 4)
                    Height = (Parent as Canvas).ActualHeight - 4;
                else
                    Height = 0;
            }
            catch
            {
            }
        }

        private void CalcWidth()
        {
            double MinWaveLength = CenterWaveLength - BandWidth / 2;
            double MaxWaveLength = CenterWaveLength + BandWidth / 2;
            double MinHitWave = WaveLengthStart;
            double MaxHitWave = WaveLengthEnd;
            // Unlike CalcPosition, both ends of the range are clamped to the window, even after
            // the 20-unit fallback.
            if (MaxWaveLength - MinWaveLength == 0)
            {
                MaxWaveLength = MinWaveLength + 20;
            }
            if (MaxHitWave > MaxWaveLength)
                MaxHitWave = MaxWaveLength;

            if (MinHitWave < MinWaveLength)
                MinHitWave = MinWaveLength;

            double Width = 0;
            if (MaxWaveLength - MinWaveLength != 0)
                Width = (MaxPixel - MinPixel) / (MaxWaveLength - MinWaveLength) * (MaxHitWave - MinHitWave);

            if (Width >= minWidth)
            {
                this.Width = Width;
                // Both branches leave MinWidth equal to the width, so layout cannot shrink the
                // control below it.
                if (Width > minWidth)
                    MinWidth = Width;
                else
                    MinWidth = minWidth;
            }
            else
            {
                // A range narrower than 10 pixels, including one that is reversed or lies entirely
                // outside the window, is drawn at 10 pixels and dimmed.
                this.Width = minWidth;
                MinWidth = minWidth;
                MakeInvalid();
            }

            // Example: with MaxPixel 1000, a left edge of 995 and a width of 10 overrun the scale;
            // 995 exceeds 990, so the left edge moves to 990 and the control is dimmed.
            if (Canvas.GetLeft(this) + this.Width <= MaxPixel)
            {
                Canvas.SetRight(this, Canvas.GetLeft(this) + this.Width);
            }
            else
            {
                if (Canvas.GetLeft(this) > MaxPixel - minWidth)
                {
                    MakeInvalid();
                    Canvas.SetLeft(this, MaxPixel - minWidth);
                }
                Canvas.SetRight(this, MaxPixel);
            }
        }
    }
}
