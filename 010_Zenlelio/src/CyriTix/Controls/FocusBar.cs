/*
 * Draws a sharpness bar whose fill is the current sharpness measured against twice the running
 * mean of all samples, plus a marker that holds the widest fill since the last reset. A change to
 * ActualSharpness, MaximumSharpness or BlockSize counts ActualSharpness as a new sample and
 * redraws. A change to IsMaxiumSharpnessReset, or a mouse press on any part of the bar, clears the
 * marker and the average instead.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.CoreControls;

namespace CyriTix.Controls
{
    /// <summary>
    /// Interaction logic for FocusBar.xaml
    /// </summary>
    public partial class FocusBar : ExtendedUserControl
    {
        public static readonly DependencyProperty ActualSharpnessProperty = DependencyProperty.Register("ActualSharpness", typeof(double), typeof(FocusBar), new UIPropertyMetadata(0.00, ValueChanged));

        public static readonly DependencyProperty MaximumSharpnessProperty = DependencyProperty.Register("MaximumSharpness", typeof(double), typeof(FocusBar), new UIPropertyMetadata(0.00, ValueChanged));

        public static readonly DependencyProperty BlockSizeProperty = DependencyProperty.Register("BlockSize", typeof(double), typeof(FocusBar), new UIPropertyMetadata(5.00, ValueChanged));

        public static readonly DependencyProperty IsMaxiumSharpnessResetProperty = DependencyProperty.Register("IsMaxiumSharpnessReset", typeof(bool), typeof(FocusBar), new UIPropertyMetadata(false, ValueChanged));

        /// <summary>
        /// Running statistics: count and totalValue give meanValue, which each sample is scaled
        /// against. maxSharpnessTextBoxWidth is the widest fill drawn since the last reset.
        /// </summary>
        private int count;
        private double currentValue;
        private double totalValue;
        private double meanValue;
        private double maxSharpnessTextBoxWidth;

        public FocusBar()
        {
            InitializeComponent();
        }

        public double ActualSharpness
        {
            get
            {
                return (double)GetValue(ActualSharpnessProperty);
            }

            set
            {
                SetValue(ActualSharpnessProperty, value);
            }
        }

        public double MaximumSharpness
        {
            get
            {
                return (double)GetValue(MaximumSharpnessProperty);
            }

            set
            {
                SetValue(MaximumSharpnessProperty, value);
            }
        }

        public double BlockSize
        {
            get
            {
                return (double)GetValue(BlockSizeProperty);
            }

            set
            {
                SetValue(BlockSizeProperty, value);
            }
        }

        public bool IsMaxiumSharpnessReset
        {
            get
            {
                return (bool)GetValue(IsMaxiumSharpnessResetProperty);
            }

            set
            {
                SetValue(IsMaxiumSharpnessResetProperty, value);
            }
        }

        /// <summary>
        /// Shared callback of all four properties; it forwards to the instance so that the reset
        /// property can be told apart from sample changes.
        /// </summary>
        private static void ValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FocusBar focusBar = d as FocusBar;
            if (focusBar != null)
            {
                focusBar.OnValueChanged(e.Property);
            }
        }

        private void OnValueChanged(DependencyProperty property)
        {
            if (property == IsMaxiumSharpnessResetProperty)
            {
                ResetMaximumSharpness();
                return;
            }

            OnValueChanged();
        }

        private void ResetMaximumSharpness(object sender, System.EventArgs e)
        {
            ResetMaximumSharpness();
        }

        /// <summary>
        /// Setting MaximumSharpness can itself fire ValueChanged and record a sample, which the
        /// following lines clear again. meanValue and currentValue stay, so the fill keeps its
        /// width until the next sample. That sample restarts the average at count 1 and, if it is
        /// nonzero, draws exactly half width.
        /// </summary>
        private void ResetMaximumSharpness()
        {
            MaximumSharpness = 0.00;
            maxSharpnessTextBoxWidth = 0.00;
            count = 0;
            totalValue = 0.00;
        }

        private void OnFocusBarLoaded(object sender, RoutedEventArgs e)
        {
            ResetSharpnessBar();
        }

        private void OnValueChanged()
        {
            count++;
            totalValue += ActualSharpness;
            meanValue = totalValue / count;
            currentValue = ActualSharpness;

            ResetSharpnessBar();
        }

        private void ResetSharpnessBar()
        {
            double actualWidth = sharpnessBox.ActualWidth;

            // Before layout the grid width is zero, so drawing waits. OnFocusBarLoaded calls this
            // again once the control is loaded.
            if (actualWidth < double.Epsilon)
            {
                return;
            }

            // Fill = clamp(0.5 × current / mean, 0, 1) × width. With mean 40 and current 60 on a
            // 200-pixel grid, 0.5 × 1.5 = 0.75 gives 150 pixels. Any sample at or above twice the
            // mean fills the whole bar.
            actualSharpnessTextBox.Width = meanValue == 0.00 ? 0.00 : System.Math.Max(System.Math.Min(0.5 * currentValue / meanValue, 1) * actualWidth, 0.00);
            maxSharpnessTextBoxWidth = System.Math.Max(maxSharpnessTextBoxWidth, actualSharpnessTextBox.Width);
            maximumSharpnessIndicatorTextBox.Width = maxSharpnessTextBoxWidth;
            // The inner indicator is two pixels narrower than the marker and never below zero.
            indicatorTextBox.Width = System.Math.Max(maximumSharpnessIndicatorTextBox.Width - 2, 0.00);
        }
    }
}
