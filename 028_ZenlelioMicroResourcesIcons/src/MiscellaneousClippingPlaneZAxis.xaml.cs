/*
 * WPF content control whose visual comes from its XAML, loaded by InitializeComponent, plus two
 * dependency properties, a clipping-plane mode and a brush, that styles and bindings can set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Zenlelio.Micro.Resources.Icons {
	/// <summary>
	/// Interaction logic for MiscellaneousClippingPlaneZAxis.xaml
	/// </summary>
	public partial class MiscellaneousClippingPlaneZAxis : ContentControl
	{
		public MiscellaneousClippingPlaneZAxis()
		{
			this.InitializeComponent();
		}

		#region DependencyProperty

		/// <summary>
		/// Unset, the mode reads as Position1, and the null callback means no handler runs when it
		/// changes.
		/// </summary>
		public static readonly DependencyProperty ClippingPlaneModeProperty =
		   DependencyProperty.Register("ClippingPlaneMode", typeof(Zenlelio.Micro.Resources.Icons.ClippingPlaneMode), typeof(MiscellaneousClippingPlaneZAxis),
				new UIPropertyMetadata(Zenlelio.Micro.Resources.Icons.ClippingPlaneMode.Position1, null));

		public Zenlelio.Micro.Resources.Icons.ClippingPlaneMode ClippingPlaneMode {
			get {
				// WPF bindings and styles call GetValue and SetValue directly, so logic added to
				// these wrappers would be skipped.
				return ((Zenlelio.Micro.Resources.Icons.ClippingPlaneMode)(this.GetValue(ClippingPlaneModeProperty)));
			}
			set {
				this.SetValue(ClippingPlaneModeProperty, value);
			}
		}

		/// <summary>
		/// One brush instance is the default for every control that never sets its own.
		/// </summary>
		public static readonly DependencyProperty ClippingPlaneBrushProperty =
		   DependencyProperty.Register("ClippingPlaneBrush", typeof(Brush), typeof(MiscellaneousClippingPlaneZAxis),
				new UIPropertyMetadata(new SolidColorBrush(Color.FromRgb(228, 54, 54)), null));

		public Brush ClippingPlaneBrush {
			get {
				return ((Brush)(this.GetValue(ClippingPlaneBrushProperty)));
			}
			set {
				this.SetValue(ClippingPlaneBrushProperty, value);
			}
		}

		#endregion
	}
}
