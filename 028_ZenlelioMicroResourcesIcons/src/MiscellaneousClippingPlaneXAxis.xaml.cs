/*
 * A content control drawn from its XAML that exposes two dependency properties, a mode and a
 * brush, which callers can set, style or bind like any WPF property.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Zenlelio.Micro.Resources.Icons
{
    public partial class MiscellaneousClippingPlaneXAxis : ContentControl
    {
        #region	Dependency properties

        /// <summary>
        /// Registered once for the type; an instance that never sets the mode reads
        /// ClippingPlaneMode.Position1.
        /// </summary>
        public static readonly DependencyProperty ClippingPlaneModeProperty = DependencyProperty.Register("ClippingPlaneMode", typeof(ClippingPlaneMode), typeof(MiscellaneousClippingPlaneXAxis), new UIPropertyMetadata(ClippingPlaneMode.Position1));
        /// <summary>
        /// The default brush, RGB 98, 133, 190, is one object created at registration and serves as
        /// the default for every instance that sets no brush.
        /// </summary>
        public static readonly DependencyProperty ClippingPlaneBrushProperty = DependencyProperty.Register("ClippingPlaneBrush", typeof(Brush), typeof(MiscellaneousClippingPlaneXAxis), new UIPropertyMetadata(new SolidColorBrush(Color.FromRgb(98, 133, 190))));

        #endregion

        #region Properties

        /// <summary>
        /// CLR wrapper only; bindings and styles write through the property system and bypass this
        /// setter, so logic placed here would not always run.
        /// </summary>
        public ClippingPlaneMode ClippingPlaneMode
        {
            get { return (ClippingPlaneMode)GetValue(ClippingPlaneModeProperty); }
            set { SetValue(ClippingPlaneModeProperty, value); }
        }

        public Brush ClippingPlaneBrush
        {
            get { return (Brush)GetValue(ClippingPlaneBrushProperty); }
            set { SetValue(ClippingPlaneBrushProperty, value); }
        }

        #endregion

        #region	Constructors

        public MiscellaneousClippingPlaneXAxis()
        {
            // Loads the XAML, which can then read both properties.
            InitializeComponent();
        }

        #endregion
    }
}
