/*
 * Declares an items control for displaying slice thickness. Its two double dependency properties,
 * ZInterval and Scaling, both default to 1.0.
 */
using System.Windows.Threading;
using System.Windows;
using System.Windows.Controls;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Display control for the slice thickness
    /// </summary>
    public partial class ZisSliceThicknessDisplayControl : ItemsControl
    {
        /// <summary>
        /// Neither property has a change callback, so a new value only reaches elements bound to
        /// it.
        /// </summary>
        public static readonly DependencyProperty ZIntervalProperty = DependencyProperty.Register("ZInterval", typeof(double), typeof(ZisSliceThicknessDisplayControl), new PropertyMetadata(1.0));
        public double ZInterval
        {
            get { return (double)GetValue(ZIntervalProperty); }
            set { this.SetValue(ZIntervalProperty, value); }
        }

        public static readonly DependencyProperty ScalingProperty = DependencyProperty.Register("Scaling", typeof(double), typeof(ZisSliceThicknessDisplayControl), new PropertyMetadata(1.0));
        public double Scaling
        {
            get { return (double)GetValue(ScalingProperty); }
            set { this.SetValue(ScalingProperty, value); }
        }

        public ZisSliceThicknessDisplayControl()
        {
            InitializeComponent();
        }
    }
}
